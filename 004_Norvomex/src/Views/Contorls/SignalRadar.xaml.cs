/*
 * Draws a radar-like indicator as a stack of concentric waves, either full circles or
 * quarter-circle fans, and animates them with storyboards. Setting WaveCount builds everything: it
 * stops and removes the old waves, sizes the control from CoreWaveRadius and WaveRadiusMargin,
 * creates one shape per index from the static visual tables, and stores a storyboard in each
 * animated shape's Tag. ToShowAnimation then starts or stops those stored storyboards. WaveStyle
 * and both radius properties have no change callback, so they take effect only if set before
 * WaveCount, and ToShowAnimation acts only on the waves present when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Norvomex.Views.Styles;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// SignalRadar.xaml 的交互逻辑
    /// </summary>
    public partial class SignalRadar : UserControl
    {
        #region 依赖属性

        /// <summary>
        /// 显示风格的依赖属性
        /// </summary>
        public static readonly DependencyProperty WaveStyleProperty =
            DependencyProperty.Register("WaveStyle", typeof(WaveStyle), typeof(SignalRadar), null);

        public WaveStyle WaveStyle
        {
            get { return (WaveStyle)GetValue(WaveStyleProperty); }
            set { SetValue(WaveStyleProperty, value); }
        }

        /// <summary>
        /// 是否显示十字叉的依赖属性
        /// </summary>
        public static readonly DependencyProperty ToShowCrossProperty =
            DependencyProperty.Register("ToShowCross", typeof(bool), typeof(SignalRadar), null);

        public bool ToShowCross
        {
            get { return (bool)GetValue(ToShowCrossProperty); }
            set { SetValue(ToShowCrossProperty, value); }
        }

        /// <summary>
        /// 核心波纹半径的依赖属性
        /// </summary>
        public static readonly DependencyProperty CoreWaveRadiusProperty =
            DependencyProperty.Register("CoreWaveRadius", typeof(double), typeof(SignalRadar), null);

        /// <summary>
        /// Radius of the innermost wave, index 0; each further wave adds WaveRadiusMargin.
        /// </summary>
        public double CoreWaveRadius
        {
            get { return (double)GetValue(CoreWaveRadiusProperty); }
            set { SetValue(CoreWaveRadiusProperty, value); }
        }

        /// <summary>
        /// 波纹间距的依赖属性
        /// </summary>
        public static readonly DependencyProperty WaveRadiusMarginProperty =
            DependencyProperty.Register("WaveRadiusMargin", typeof(double), typeof(SignalRadar), null);

        public double WaveRadiusMargin
        {
            get { return (double)GetValue(WaveRadiusMarginProperty); }
            set { SetValue(WaveRadiusMarginProperty, value); }
        }

        /// <summary>
        /// 波纹个数的依赖属性
        /// </summary>
        public static readonly DependencyProperty WaveCountProperty =
            DependencyProperty.Register("WaveCount", typeof(int), typeof(SignalRadar), new PropertyMetadata(0, _OnWaveCountChanged));

        /// <summary>
        /// Changing this rebuilds all waves. Setting the same value again raises no callback, so it
        /// cannot force a rebuild after the style or radii change.
        /// </summary>
        public int WaveCount
        {
            get { return (int)GetValue(WaveCountProperty); }
            set { SetValue(WaveCountProperty, value); }
        }

        /// <summary>
        /// 是否显示动画的依赖属性
        /// </summary>
        public static readonly DependencyProperty ToShowAnimationProperty =
            DependencyProperty.Register("ToShowAnimation", typeof(bool), typeof(SignalRadar), new PropertyMetadata(false, _OnToShowAnimationChanged));

        public bool ToShowAnimation
        {
            get { return (bool)GetValue(ToShowAnimationProperty); }
            set { SetValue(ToShowAnimationProperty, value); }
        }

        #endregion

        #region 依赖属性的回调方法

        /// <summary>
        /// 由波纹个数改变带来的波纹改变
        /// </summary>
        private static void _OnWaveCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                // The callback is static, so the control comes from obj. Stored storyboards are
                // stopped with their wave as containing object, matching how they were begun,
                // before the shapes are discarded.
                var control = obj as SignalRadar;

                foreach (Shape oldWave in control.waveContainer.Children)
                {
                    var oldStoryboard = oldWave.Tag as Storyboard;
                    if (oldStoryboard != null)
                        oldStoryboard.Stop(oldWave);
                }
                control.waveContainer.Children.Clear();
                // The size follows the outermost wave's radius: a circle needs twice that radius,
                // while a fan anchored at the bottom centre needs it once. With CoreWaveRadius 20,
                // WaveRadiusMargin 15 and WaveCount 5, that radius is 20 + 4 × 15 = 80, giving 160
                // × 160 for circles and 80 × 80 for fans.
                control.Height = control.WaveStyle == WaveStyle.Circle 
                    ? (control.CoreWaveRadius + (control.WaveCount - 1) * control.WaveRadiusMargin) * 2 
                    : (control.CoreWaveRadius + (control.WaveCount - 1) * control.WaveRadiusMargin);
                control.Width = control.Height;

                // Waves are added from the highest index down to 0, so child position 0 holds the
                // outermost wave and later, smaller shapes come after it. Indexes with no table
                // entry yield null and are skipped, so this loop adds at most five waves.
                for (int index = (int)args.NewValue - 1; index >= 0; index--)
                {
                    var wave = _CreateWaveInContainer(control.WaveStyle, new Size(control.Width, control.Height),
                        index, control.CoreWaveRadius, control.WaveRadiusMargin);
                    if (wave != null)
                    {
                        wave.Opacity = 1;
                        control.waveContainer.Children.Add(wave);
                    }
                }

                // Storyboards are built only after all shapes exist, because the circle variant
                // uses each shape's position in the container.
                _CreateRadarStoryboard(control);
            }
            catch
            {

            }
        }

        #region 波

        /// <summary>
        /// 生成指定风格，指定序列的波（并处理转换矩阵）
        /// </summary>
        private static Shape _CreateWaveInContainer(WaveStyle style, Size containerSize, int index, double radius, double radiusMargin)
        {
            Shape shape = null;

            try
            {
                // The fan geometry spans a quarter arc from straight up to the right of its
                // origin. Rotating it by −45 degrees about the origin centres the 90-degree fan on
                // the upward direction, and the translation moves the origin to the bottom centre
                // of the container.
                switch (style)
                {
                    case WaveStyle.Circle:
                        shape = _CreateCircleWave(index, radius, radiusMargin);
                        break;
                    case WaveStyle.Arc:
                        shape = _CreateArcWave(index, radius, radiusMargin);
                        var tgForArc = new TransformGroup();
                        tgForArc.Children.Add(new RotateTransform(-45, 0, 0));
                        tgForArc.Children.Add(new TranslateTransform(containerSize.Width / 2, containerSize.Height));
                        shape.RenderTransform = tgForArc;
                        break;
                }
            }
            catch
            {

            }

            return shape;
        }

        /// <summary>
        /// 生成圆形波
        /// </summary> 
        private static Shape _CreateCircleWave(int index, double radius, double radiusMargin)
        {
            Ellipse ellipse = null;

            try
            {
                // Only indexes 0 to 4 have entries; any other index returns null. The entry is
                // shared through the static table, and its Radius is overwritten on each call. For
                // example, index 2 with radius 20 and margin 15 gets 50 and an ellipse 100 wide
                // and high.
                if (CircleWaveVisualData.Value.ContainsKey(index))
                {
                    var visual = CircleWaveVisualData.Value[index];
                    visual.Radius = radius + index * radiusMargin;

                    ellipse = new Ellipse();
                    ellipse.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ellipse.VerticalAlignment = VerticalAlignment.Stretch;
                    ellipse.Height = visual.Radius * 2;
                    ellipse.Width = ellipse.Height;
                    ellipse.Stroke = visual.StrokeBrush;
                    ellipse.StrokeThickness = visual.StrokeThickness;
                    ellipse.Fill = visual.FillBrush;
                    ellipse.Name = string.Format("wave{0}", index);
                }
            }
            catch
            {
                ellipse = null;
            }

            return ellipse;
        }

        /// <summary>
        /// 生成扇形波
        /// </summary>
        private static Shape _CreateArcWave(int index, double radius, double radiusMargin)
        {
            Path pathResult = null;

            try
            {
                if (ArcWaveVisualData.Value.ContainsKey(index))
                {
                    var visual = ArcWaveVisualData.Value[index];
                    visual.Radius = radius + index * radiusMargin;
                    
                    // The figure starts at the origin, moves unstroked to (0, −r), draws the
                    // stroked quarter arc clockwise to (r, 0) and returns unstroked, so only the
                    // curved edge of the filled sector is outlined. The arc is the second segment,
                    // which is the one the fan storyboard later animates as Segments[1].
                    var pfArc = new PathFigure();
                    pfArc.StartPoint = new Point(0, 0);
                    pfArc.Segments.Add(new LineSegment(new Point(0, -visual.Radius), false));
                    pfArc.Segments.Add(new ArcSegment(new Point(visual.Radius, 0), new Size(visual.Radius, visual.Radius), 90, false, SweepDirection.Clockwise, true));
                    pfArc.Segments.Add(new LineSegment(pfArc.StartPoint, false));

                    var pgArc = new PathGeometry();
                    pgArc.Figures.Add(pfArc);

                    pathResult = new Path();
                    pathResult.Fill = visual.FillBrush;
                    pathResult.Stroke = visual.StrokeBrush;
                    pathResult.StrokeThickness = visual.StrokeThickness;
                    pathResult.Data = pgArc;
                }
            }
            catch
            {
                pathResult = null;
            }

            return pathResult;
        }

        #endregion

        #region 故事板

        /// <summary>
        /// 生成星达的引擎：故事板
        /// </summary>
        private static void _CreateRadarStoryboard(SignalRadar radar)
        {
            try
            {
                //由样式生成不同的故事板
                switch (radar.WaveStyle)
                {
                    case WaveStyle.Circle:
                        _CreateCircleRadarStoryBoard(radar);
                        break;
                    case WaveStyle.Arc:
                        _CreateArcRadarStoryBoard(radar);
                        break;
                }
            }
            catch
            {

            }
        }
        
        /// <summary>
        /// 在样式是圆形的情况下生成故事板
        /// </summary>
        private static void _CreateCircleRadarStoryBoard(SignalRadar radar)
        {
            try
            {
                // Child position i is passed as the wave's index. Because waves were added
                // outermost first, position 0 is the outermost ring.
                int count = radar.waveContainer.Children.Count;
                
                //循环创建各个波纹对象的故事板
                for(int i = 0 ; i < count ; ++i)
                {
                    var wave = radar.waveContainer.Children[i] as Shape;
                    var storyboardForEveryWave = _CreateCircleWaveStoryboard(wave, i, count);
                    wave.Tag = storyboardForEveryWave;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 在圆形样式的方式下针对单个波纹生成故事板
        /// </summary>
        private static Storyboard _CreateCircleWaveStoryboard(Shape wave, int index, int waveCount)
        {
            Storyboard storyboardForWave = null;

            try
            {
                var colorKeyFrames = new ColorAnimationUsingKeyFrames();
                // One cycle lasts waveCount − 2 seconds, for example 3 seconds for five waves, and
                // repeats forever without reversing.
                colorKeyFrames.Duration = new Duration(TimeSpan.FromSeconds(waveCount - 2));
                colorKeyFrames.AutoReverse = false;
                colorKeyFrames.RepeatBehavior = RepeatBehavior.Forever;

                // One key frame is added per wave at 1 − i / waveCount of the cycle, highlighted
                // only where i equals this wave's position. With five waves the frames fall at 20,
                // 40, 60, 80 and 100 percent for i = 4 down to 0. Position 4, the innermost ring,
                // therefore lights at 20 percent and position 0, the outermost, at 100 percent, so
                // the highlight travels outward.
                for (int i = waveCount - 1; i >= 0; --i)
                {
                    colorKeyFrames.KeyFrames.Add(
                        new LinearColorKeyFrame(
                            (i == index) ? Colors.YellowGreen : Colors.WhiteSmoke, 
                            KeyTime.FromPercent(1 - (double)i / waveCount)));
                }

                Storyboard.SetTarget(colorKeyFrames, wave);
                // The path animates the colour of the stroke brush and so assumes Stroke holds a
                // SolidColorBrush. The animation targets the wave object directly rather than a
                // name.
                Storyboard.SetTargetProperty(colorKeyFrames, new PropertyPath("(Shape.Stroke).(SolidColorBrush.Color)"));

                storyboardForWave = new Storyboard();
                storyboardForWave.Children.Add(colorKeyFrames);
            }
            catch
            {
                storyboardForWave = null;
            }

            return storyboardForWave;
        }

        /// <summary>
        /// 在样式是扇形的情况下生成故事板
        /// </summary>
        private static void _CreateArcRadarStoryBoard(SignalRadar radar)
        {
            try
            {
                // The animated fan reuses the entry of the second-highest index, so its radius
                // matches that wave, for example 20 + 3 × 15 = 65 for five waves. The same value
                // is recomputed here as the motion-path radius.
                int index = radar.WaveCount - 2;
                double radius = radar.CoreWaveRadius + (radar.WaveCount - 2) * radar.WaveRadiusMargin;

                var wave = _CreateWaveInContainer(radar.WaveStyle, new Size(radar.Width, radar.Height),
                        index, radar.CoreWaveRadius, radar.WaveRadiusMargin) as Path;

                if (wave != null)
                {
                    // The name lets the arc switch find this overlay among the static waves. It is
                    // added last, so it follows them in the container and is drawn at half
                    // opacity.
                    wave.Name = "storyboardWave";
                    wave.Opacity = 0.5;
                    // In high-contrast mode the fill from the table is kept instead of the fixed
                    // highlight colour.
                    if (!SystemParameters.HighContrast)
                        wave.Fill = Brushes.YellowGreen;

                    radar.waveContainer.Children.Add(wave);

                    var temp = wave.Data as PathGeometry;
                    var arcForAnimation = temp.Figures[0].Segments[1] as ArcSegment;
                    // The arc segment is registered as "arc" in the name scope reached from the
                    // wave, so the storyboard can target it by name. A registration left by an
                    // earlier build is removed first, because registering a name twice in one
                    // scope throws.
                    if (wave.FindName("arc") != null)
                        wave.UnregisterName("arc");
                    wave.RegisterName("arc", arcForAnimation);

                    // The arc's end point travels along a quarter circle of the same radius from
                    // top to right, so the sector opens from nothing to the full quarter and, with
                    // AutoReverse, closes again. Each direction takes WaveCount − 3 seconds, for
                    // example 2 seconds for five waves.
                    var storyboardForWave = new PointAnimationUsingPath();
                    storyboardForWave.Duration = new Duration(TimeSpan.FromSeconds(radar.WaveCount - 3));
                    storyboardForWave.AutoReverse = true;
                    storyboardForWave.RepeatBehavior = RepeatBehavior.Forever;

                    var pf = new PathFigure();
                    pf.StartPoint = new Point(0, -radius);
                    pf.Segments.Add(new ArcSegment(new Point(radius, 0), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));

                    var pg = new PathGeometry();
                    pg.Figures.Add(pf);

                    storyboardForWave.PathGeometry = pg;
                    Storyboard.SetTargetName(storyboardForWave, "arc");
                    Storyboard.SetTargetProperty(storyboardForWave, new PropertyPath(ArcSegment.PointProperty));

                    var storyboard = new Storyboard();
                    storyboard.Children.Add(storyboardForWave);

                    // In the fan style only this overlay carries a storyboard; the static waves
                    // keep a null Tag.
                    wave.Tag = storyboard;
                }
            }
            catch
            {

            }
        }

        #endregion

        /// <summary>
        /// 表示该动画状态已经切换的回调方法
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        private static void _OnToShowAnimationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var control = obj as SignalRadar;

                // NewValue is the requested state. A change made before WaveCount has built any
                // waves finds none and starts nothing.
                _SetRadarStoryboardSwitch(control, (bool)args.NewValue);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 对给定的星达对象的动画进行打开关闭操作（根据动作本身的类型，决定不同的操作手段）
        /// </summary>
        private static void _SetRadarStoryboardSwitch(SignalRadar radar, bool toTrunOn)
        {
            try
            {
                switch (radar.WaveStyle)
                {
                    case WaveStyle.Circle:
                        _SetCircleRadarStoryboardSwitch(radar, toTrunOn);
                        break;
                    case WaveStyle.Arc:
                        _SetArcRadarStoryboardSwitch(radar, toTrunOn);
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 对波纹为圆样式的星达对象进行动画的打开或关闭操作
        /// </summary>
        private static void _SetCircleRadarStoryboardSwitch(SignalRadar radar, bool toTrunOn)
        {
            try
            {
                // Each wave is begun with itself as containing object and as controllable, which
                // lets a later Stop on the same wave halt it.
                foreach (Shape wave in radar.waveContainer.Children)
                {
                    var storyboard = wave.Tag as Storyboard;

                    if (toTrunOn)
                    {
                        storyboard.Begin(wave, true);
                    }
                    else
                    {
                        storyboard.Stop(wave);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 对波纹为扇形样式的星达对象进行动画的打开或关闭操作
        /// </summary>
        private static void _SetArcRadarStoryboardSwitch(SignalRadar radar, bool toTrunOn)
        {
            try
            {
                Shape wave = null;
                
                // The overlay is found by the name set when it was built; if it is absent, nothing
                // happens.
                foreach (Shape item in radar.waveContainer.Children)
                {
                    if (item.Name == "storyboardWave")
                    {
                        wave = item;
                        break;
                    }
                }

                if (wave != null)
                {
                    var storyboard = wave.Tag as Storyboard;

                    if (toTrunOn)
                    {
                        // Begin resolves the target name "arc" through the wave's name scope,
                        // where the arc segment was registered.
                        storyboard.Begin(wave, true);
                    }
                    else
                    {
                        storyboard.Stop(wave);
                    }
                }
            }
            catch
            {

            }
        }

        #endregion

        public SignalRadar()
        {
            InitializeComponent();
        }
    }

    #region Wave Style

    /// <summary>
    /// 星达的波的风格
    /// </summary>
    public enum WaveStyle
    {
        /// <summary>
        /// 圆形
        /// </summary>
        Circle,
        /// <summary>
        /// 扇形
        /// </summary>
        Arc,
    }

    #endregion

    /// <summary>
    /// 单个波的数据
    /// </summary>
    public class WaveVisualData
    {
        public int Index { get; set; }
        /// <summary>
        /// Left at 0 in the tables and filled in by the wave builders just before each shape is
        /// made.
        /// </summary>
        public double Radius { get; set; }
        public double StrokeThickness { get; set; }
        public Brush StrokeBrush { get; set; }
        public Brush FillBrush { get; set; }
    }

    /// <summary>
    /// 多个圆形波的数据
    /// </summary>
    public class CircleWaveVisualData
    {
        private static IDictionary<int, WaveVisualData> _value = null;
        public static IDictionary<int, WaveVisualData> Value
        {
            get
            {
                // Built once on first access and shared by every SignalRadar. Entries 0 to 4 get
                // stroke thicknesses falling from 10 to 2, so inner rings are drawn heavier, and
                // the five entries cap how many circle waves can appear.
                if (_value == null)
                {
                    _value = new Dictionary<int, WaveVisualData>();
                    var wave0 = new WaveVisualData()
                    {
                        Index = 0, Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 10,
                        FillBrush = AppColors.CircleWave0DataBrush
                    };
                    _value.Add(wave0.Index, wave0);
                    var wave1 = new WaveVisualData()
                    {
                        Index = 1, Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 8,
                        FillBrush = AppColors.CircleWave1DataBrush
                    };
                    _value.Add(wave1.Index, wave1);
                    var wave2 = new WaveVisualData()
                    {
                        Index = 2, Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 6,
                        FillBrush = AppColors.CircleWave2DataBrush
                    };
                    _value.Add(wave2.Index, wave2);
                    var wave3 = new WaveVisualData()
                    {
                        Index = 3, Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 4,
                        FillBrush = AppColors.CircleWave3DataBrush
                    };
                    _value.Add(wave3.Index, wave3);
                    var wave4 = new WaveVisualData()
                    {
                        Index = 4, Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 2,
                        FillBrush = AppColors.CircleWave4DataBrush
                    };
                    _value.Add(wave4.Index, wave4);
                }
                return _value;
            }
        }
    }

    /// <summary>
    /// 多个扇形波的数据
    /// </summary>
    public class ArcWaveVisualData
    {
        private static IDictionary<int, WaveVisualData> _value = null;
        public static IDictionary<int, WaveVisualData> Value
        {
            get
            {
                // Same lazily built shared table as the circle one, except for a plain light-blue
                // stroke on the outermost entry. The fan builder writes each entry's Radius as it
                // uses it.
                if (_value == null)
                {
                    _value = new Dictionary<int, WaveVisualData>();
                    var wave0 = new WaveVisualData()
                    {
                        Index = 0,
                        Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 10,
                        FillBrush = AppColors.CircleWave0DataBrush
                    };
                    _value.Add(wave0.Index, wave0);
                    var wave1 = new WaveVisualData()
                    {
                        Index = 1,
                        Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 8,
                        FillBrush = AppColors.CircleWave1DataBrush
                    };
                    _value.Add(wave1.Index, wave1);
                    var wave2 = new WaveVisualData()
                    {
                        Index = 2,
                        Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 6,
                        FillBrush = AppColors.CircleWave2DataBrush
                    };
                    _value.Add(wave2.Index, wave2);
                    var wave3 = new WaveVisualData()
                    {
                        Index = 3,
                        Radius = 0,
                        StrokeBrush = AppColors.CircleWaveLineBrush,
                        StrokeThickness = 4,
                        FillBrush = AppColors.CircleWave3DataBrush
                    };
                    _value.Add(wave3.Index, wave3);
                    var wave4 = new WaveVisualData()
                    {
                        Index = 4,
                        Radius = 0,
                        StrokeBrush = Brushes.LightBlue,
                        StrokeThickness = 2,
                        FillBrush = AppColors.CircleWave4DataBrush
                    };
                    _value.Add(wave4.Index, wave4);
                }
                return _value;
            }
        }
    }
}
