/*
 * A step indicator node that draws a circular outline with an index and a description. A status
 * change picks the outline width from HighlightDiameter for the Ongoing state and from Diameter
 * otherwise, and it recolours the outline and text from AppColors. A Diameter change resizes the
 * outline directly. Both callbacks keep the outline circular by copying width to height and using
 * half the width as the corner radius. The constructor calls InitializeComponent before Initialize
 * because the callbacks touch the named elements outline, index and description.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Norvomex.Assets.Strings;
using Norvomex.Views.Styles;

namespace Norvomex.Views.Contorls
{
    public enum NodeStatus
    {
        NotStarted,
        /// <summary>
        /// The only state that sizes the outline with HighlightDiameter instead of Diameter.
        /// </summary>
        Ongoing,
        Finished,
    }

    /// <summary>
    /// NavigatorNode.xaml 的交互逻辑
    /// </summary>
    public partial class NavigatorNode : UserControl
    {
        // Using a DependencyProperty as the backing store for Status.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(NodeStatus), typeof(NavigatorNode), 
                new PropertyMetadata(NodeStatus.NotStarted, new PropertyChangedCallback(_OnStatusChanged)));

        // Using a DependencyProperty as the backing store for Index.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.Register("Index", typeof(string), typeof(NavigatorNode), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Description.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(NavigatorNode), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for HightlightDiameter.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HighlightDiameterProperty =
            DependencyProperty.Register("HighlightDiameter", typeof(double), typeof(NavigatorNode), new PropertyMetadata(default(double)));

        // Using a DependencyProperty as the backing store for Diameter.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.Register("Diameter", typeof(double), typeof(NavigatorNode), new PropertyMetadata((double)0.0, new PropertyChangedCallback(_OnDiameterChanged)));

        /// <summary>
        /// Reads the new value through node.Status. A non-NavigatorNode object, or a call before
        /// the named elements exist, throws inside the try and changes nothing.
        /// </summary>
        private static void _OnStatusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                NavigatorNode node = obj as NavigatorNode;
                switch (node.Status)
                {
                // NotStarted and Finished share the normal diameter and differ only in their
                // brushes.
                case NodeStatus.NotStarted:
                    node.outline.Width = node.Diameter;
                    node.outline.BorderBrush = AppColors.NavigatorNodeNotStartedOutlineBoderBrush;
                    node.outline.Background = AppColors.NavigatorNodeNotStartedOutlineBackground;
                    node.index.Foreground = AppColors.NavigatorNodeNotStartedIndexForeground;
                    node.description.Foreground = AppColors.NavigatorNodeNotStartedDescriptionForeground;
                    break;
                
                // HighlightDiameter has no change callback, so a new highlight size takes effect
                // only on the next Status change.
                case NodeStatus.Ongoing:
                    node.outline.Width = node.HighlightDiameter;
                    node.outline.BorderBrush = AppColors.NavigatorNodeOngoingOutlineBoderBrush;
                    node.outline.Background = AppColors.NavigatorNodeOngoingOutlineBackground;
                    node.index.Foreground = AppColors.NavigatorNodeOngoingIndexForeground;
                    node.description.Foreground = AppColors.NavigatorNodeOngoingDescriptionForeground;
                    break;

                case NodeStatus.Finished:
                    node.outline.Width = node.Diameter;
                    node.outline.BorderBrush = AppColors.NavigatorNodeFinishedOutlineBoderBrush;
                    node.outline.Background = AppColors.NavigatorNodeFinishedOutlineBackground;
                    node.index.Foreground = AppColors.NavigatorNodeFinishedIndexForeground;
                    node.description.Foreground = AppColors.NavigatorNodeFinishedDescriptionForeground;
                    break;    
                }
                
                // Example: a width of 24 gives a height of 24 and a corner radius of 12, which
                // draws a circle.
                node.outline.Height = node.outline.Width;
                node.outline.CornerRadius = new CornerRadius(node.outline.Width / 2.0);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs whatever the current Status is, so a new Diameter replaces the highlight width on
        /// an Ongoing node until Status changes again.
        /// </summary>
        private static void _OnDiameterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                NavigatorNode node = obj as NavigatorNode;
                // NewValue is always a double here because the property is registered with that
                // type.
                node.outline.Width = (double)args.NewValue;
                node.outline.Height = node.outline.Width;
                node.outline.CornerRadius = new CornerRadius(node.outline.Width / 2.0);
            }
            catch
            {

            }
        }

        #region Constructor
        public NavigatorNode()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the named elements exist when any change callback
            // fires.
            Initialize();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Setting a different value through this wrapper triggers _OnStatusChanged; assigning the
        /// current value does not.
        /// </summary>
        public NodeStatus Status
        {
            set
            {
                SetValue(StatusProperty, value);
            }

            get
            {
                return (NodeStatus)GetValue(StatusProperty);
            }
        }

        public string Index
        {
            set
            {
                SetValue(IndexProperty, value);
            }

            get
            {
                return (string)GetValue(IndexProperty);
            }
        }

        public string Description
        {
            set
            {
                SetValue(DescriptionProperty, value);
            }

            get
            {
                return (string)GetValue(DescriptionProperty);
            }
        }

        /// <summary>
        /// Changing this immediately resizes the outline through _OnDiameterChanged.
        /// </summary>
        public double Diameter
        {
            set
            {
                SetValue(DiameterProperty, value);
            }

            get
            {
                return (double)GetValue(DiameterProperty);
            }
        }

        /// <summary>
        /// Consulted only when Status becomes Ongoing.
        /// </summary>
        public double HighlightDiameter
        {
            set
            {
                SetValue(HighlightDiameterProperty, value);
            }

            get
            {
                return (double)GetValue(HighlightDiameterProperty);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// These become local values, which override style setters; XAML attributes on the instance
        /// are applied later and replace them.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // 0 equals the registered default, so the effective value does not change and no
                // callback resizes the outline here.
                Diameter = 0;
                HighlightDiameter = 0;
                Index = "";
                Description = "";                
                // NotStarted equals the default, so no callback fires. The outline keeps its XAML
                // brushes until Status actually changes, and the Diameter callback alone sets its
                // size.
                Status = NodeStatus.NotStarted;
            }
            catch
            {

            }
        }
        #endregion
    }
}
