using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.PlusFeatures
{
    /// <summary>
    /// Photo show from the phone: the phone sends the list of its photos and the one to show; the
    /// shown photo is fetched raw and the others as thumbnails, and the viewer is opened and moved
    /// through "BrowseImagesRequestedToken" and "BrowseImagesIndexChangedToken".
    /// </summary>
    internal static class PlayToHandler
    {
        private const string PlayToFolderName = "PlayTo";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly object SyncRoot = new object();
        private static CoreContext current;
        private static CoreFileInfo shown;

        internal static void OnCommand(CoreContext context, Command command, ControlMessage message)
        {
            var content = message.MessageContent as ControlPhotoMessageContent;
            switch (command)
            {
                case Command.PLAY:
                case Command.NEXT:
                case Command.PREVIOUS:
                    if (content == null || content.Items == null || content.Items.Count == 0)
                    {
                        Logger.Warn("OnCommand: {0} came without photos.", command);
                        return;
                    }

                    Show(context, content, command == Command.PLAY);
                    break;

                case Command.ESCAPE:
                    StopPlayto();
                    Messenger.Default.Send(false, "BrowseImagesRequestedToken");
                    break;

                default:
                    Logger.Trace("OnCommand: Nothing to do for {0}.", command);
                    break;
            }
        }

        /// <summary>
        /// Stops fetching photos for the show that is open.
        /// </summary>
        internal static void StopPlayto()
        {
            CoreContext context;
            lock (SyncRoot)
            {
                context = current;
                current = null;
                shown = null;
            }

            if (context != null)
            {
                context.PlayToDownloadManager.Shutdown();
            }
        }

        private static void Show(CoreContext context, ControlPhotoMessageContent content, bool open)
        {
            string folder = Path.Combine(ConfigurationManager.DataLocation, PlayToFolderName);
            List<CoreRawImageFileInfo> photos = content.Items.Select(item => item.ToCoreImageFileInfo(context, folder)).ToList();
            int index = content.PlayIndex - content.StartIndex;
            CoreRawImageFileInfo photo = photos[index >= 0 && index < photos.Count ? index : 0];

            // The shown photo comes first, then the thumbnails of the others.
            var list = new LinkedList<CoreItemInfo>();
            list.AddLast(photo);
            foreach (var other in photos.Where(p => p != photo && p.Thumbnail != null && p.Thumbnail.Status != CoreItemStatus.Transferred))
            {
                list.AddLast(other.Thumbnail);
            }

            CoreFileInfo previous;
            lock (SyncRoot)
            {
                current = context;
                previous = shown;
                shown = photo;
            }

            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(ConfigurationManager.ThumbnailsLocation);
            context.PlayToDownloadManager.PlayToDownloadAsync(list);
            if (open)
            {
                Messenger.Default.Send(true, "BrowseImagesRequestedToken");
            }

            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.PropertyChangedMessage<CoreFileInfo>(context, previous, photo, "PlayIndex"), "BrowseImagesIndexChangedToken");
        }
    }
}
