/*
 * Wraps the native tracking library behind a single instance. Initialize starts the library for
 * the process's main window, sets channel, version and timeouts, and only then sets IsEnable. The
 * DoTrackEvent overloads and ItemClick forward to the library only while IsEnable is true, so
 * before a successful Initialize or after Cancel they do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Native;

namespace Norvomex.Foundation.Metrics
{

    public class AvatarCollection
    {

        private bool IsEnable;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created during type initialization; the private constructor prevents any other instance
        /// from being made.
        /// </summary>
        private static readonly AvatarCollection Instance = new AvatarCollection();

        //不让实例化
        private AvatarCollection() { }


        //使用单例设计模式
        public static AvatarCollection GetAvatarInstance()
        {
            return Instance;
        }

        private string Version
        {
            get
            {
                string version = null;
                try
                {
                    // If reading the device version throws, the empty catch swallows the exception
                    // and the getter returns an empty string.
                    return CoreLocalDevice.Instance.Version.ToString();
                }
                catch { }
                return version ?? "";
            }
        }

        #region Interface {Native -> Client}
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 初始化Avatar
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            //获取主窗体句柄
            if (Avatar.Initialize(Avatar.GetCurrentWindowHandle(), ConfigurationManager.AvatarLocation) == -1)
            {
                // A -1 from the native initialize, or a tracker that reports itself uninitialized,
                // leaves IsEnable false, so later tracking calls are no-ops.
                return false;
            }

            if (!Avatar.IsTrackerInitialized())
            {
                return false;
            }

            //设置渠道信息、版本信息。
            Avatar.SetChannel(ConfigurationManager.CurrentConfiguration.Channel);
            Avatar.SetAppVersion(Version);

            //设置超时
            Avatar.SetTerminateTimeoutsMs(100, 100, 100, 100);
            Avatar.EnableTrack();

            //设置启用统计
            IsEnable = true;
            return true;
        }

        /// <summary> 结束Avatar </summary>
        public bool Cancel()
        {
            System.Threading.Thread.Sleep(500);
            // Terminate runs only if Initialize had succeeded; the method returns true either way.
            if (IsEnable)
                Avatar.Terminate();

            System.Threading.Thread.Sleep(1000);
            IsEnable = false;
            return true;
        }
        #endregion

        #region Interface {Client -> Native}
        public void DoTrackEvent(string category, string action, string label, int value, int pairCount, ParamPair[] listParams)
        {
            if (IsEnable)
            {
                Avatar.TrackEvent2(category, action, label, value, listParams.Length, listParams);
            }
        }

        public void DoTrackEvent(string category, string action, string label, int value, Dictionary<string, string> listData)
        {
            // The pair array is built even when tracking is disabled, and a null dictionary throws
            // here.
            var pair = new ParamPair[listData.Count];
			for (var i = 0; i < listData.Count; i++)
			{
				// Keys are read by position, so pairs follow the dictionary's enumeration order.
				// For example, {"a":"1","b":"2"} gives pair[0] = a/1 and pair[1] = b/2. Because
				// ParamPair is a struct, pair[i].Key writes into the array element itself.
				var key = listData.Keys.ToList()[i];
                pair[i].Key = key;
                pair[i].Value = listData[key];
            }

            if (IsEnable)
            {
                Avatar.TrackEvent2(category, action, label, value, pair.Length, pair);
            }
        }

        /// <summary>%UL埋点－单个按钮</summary>
        public void ItemClick(string userAction, string pageName)
        {
            // Like the event methods, this call reaches the native library only while IsEnable is set.
            if (IsEnable)
                Avatar.TrackUserAction(userAction, pageName);
        }

        public void DoTrackEvent(string category, string action)
        {
            // Sends an empty label, a value of 1 and no parameters through the first overload,
            // which applies the IsEnable check.
            var pair = new ParamPair[0];
            DoTrackEvent(category, action, "", 1, 0, pair);
        }

        #endregion
    }
}
