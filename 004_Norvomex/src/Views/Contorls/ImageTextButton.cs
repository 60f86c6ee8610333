/*
 * A Button subclass that carries image, text and background layout settings as dependency
 * properties. The class itself reads none of them; they exist so a style, template or binding can
 * consume them. The constructor keys the default style to this exact type and turns on
 * ToShowAccessText, so a subclass that sets its own key gets a separate default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Norvomex.Views.Contorls
{
    public class ImageTextButton : Button
    {
        #region Dependency Properties
        /// <summary>
        /// The default is Orientation.Horizontal, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
                typeof(Orientation),
                typeof(ImageTextButton),
                new PropertyMetadata(default(Orientation)));

        /// <summary>
        /// The registered default is false, but the constructor assigns true as a local value. That
        /// local value outranks style setters, so only markup, code or a binding on the instance
        /// can turn it off.
        /// </summary>
        public static readonly DependencyProperty ToShowAccessTextProperty =
            DependencyProperty.Register("ToShowAccessText",
                typeof(bool),
                typeof(ImageTextButton),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// Null until set, so text content is empty unless assigned.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                typeof(string),
                typeof(ImageTextButton),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to a zero Thickness on all four sides.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty =
            DependencyProperty.Register("TextMargin",
                typeof(Thickness),
                typeof(ImageTextButton),
                new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// The normal image. The focused and pressed variants below are separate properties and
        /// also default to null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource",
                typeof(ImageSource),
                typeof(ImageTextButton),
                new PropertyMetadata(null));

        /// <summary>
        /// Null unless assigned; nothing in this class substitutes ImageSource when it is unset.
        /// </summary>
        public static readonly DependencyProperty FocusedImageSourceProperty =
            DependencyProperty.Register("FocusedImageSource",
                typeof(ImageSource),
                typeof(ImageTextButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register("PressedImageSource",
                typeof(ImageSource),
                typeof(ImageTextButton),
                new PropertyMetadata(null));

        /// <summary>
        /// Width and height default to 0 and are independent; the class never derives one from the
        /// other or from the image.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth",
                typeof(double),
                typeof(ImageTextButton),
                new PropertyMetadata(default(double)));

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight",
                typeof(double),
                typeof(ImageTextButton),
                new PropertyMetadata(default(double)));

        public static readonly DependencyProperty ImageMarginProperty =
            DependencyProperty.Register("ImageMargin",
                typeof(Thickness),
                typeof(ImageTextButton),
                new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Defaults to 0 like the other doubles, so consumers see 0 unless a value is assigned.
        /// </summary>
        public static readonly DependencyProperty TextMaxWidthProperty =
            DependencyProperty.Register("TextMaxWidth",
                typeof(double),
                typeof(ImageTextButton),
                new PropertyMetadata(default(double)));

        /// <summary>
        /// Defaults to false; the width, height, corner radius and margin properties that follow
        /// describe that background.
        /// </summary>
        public static readonly DependencyProperty ToShowBackgroundProperty =
            DependencyProperty.Register("ToShowBackground",
                typeof(bool),
                typeof(ImageTextButton),
                new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty BackgroundWidthProperty =
            DependencyProperty.Register("BackgroundWidth",
                typeof(double),
                typeof(ImageTextButton),
                new PropertyMetadata(default(double)));

        public static readonly DependencyProperty BackgroundHeightProperty =
            DependencyProperty.Register("BackgroundHeight",
                typeof(double),
                typeof(ImageTextButton),
                new PropertyMetadata(default(double)));

        /// <summary>
        /// The default CornerRadius is 0 on every corner, giving square corners.
        /// </summary>
        public static readonly DependencyProperty BackgroundCornerRadiusProperty =
            DependencyProperty.Register("BackgroundCornerRadius",
                typeof(CornerRadius),
                typeof(ImageTextButton),
                new PropertyMetadata(default(CornerRadius)));

        public static readonly DependencyProperty BackgroundMarginProperty =
            DependencyProperty.Register("BackgroundMargin",
                typeof(Thickness),
                typeof(ImageTextButton),
                new PropertyMetadata(default(Thickness)));
        #endregion

        #region Constructor
        public ImageTextButton()
            : base()
        {
            // WPF looks up the default style by this key, so a style targeting ImageTextButton
            // applies even to subclasses unless they replace the key.
            this.DefaultStyleKey = typeof(ImageTextButton);
            // Set after the base constructor, as a local value, overriding the registered default
            // of false.
            ToShowAccessText = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each wrapper below only forwards to SetValue or GetValue. Bindings, styles and XAML
        /// bypass the wrappers, so logic added to a setter would not run for them.
        /// </summary>
        public Orientation Orientation
        {
            set
            {
                SetValue(OrientationProperty, value);
            }

            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
        }

        public string Text
        {
            set
            {
                SetValue(TextProperty, value);
            }

            get
            {
                return (string)GetValue(TextProperty);
            }
        }

        /// <summary>
        /// Reads true on a new instance because of the constructor assignment, not the registered
        /// metadata default.
        /// </summary>
        public bool ToShowAccessText
        {
            set
            {
                SetValue(ToShowAccessTextProperty, value);
            }

            get
            {
                return (bool)GetValue(ToShowAccessTextProperty);
            }
        }

        public Thickness TextMargin
        {
            set
            {
                SetValue(TextMarginProperty, value);
            }

            get
            {
                return (Thickness)GetValue(TextMarginProperty);
            }
        }

        /// <summary>
        /// Returns null when unset; callers must handle a missing image.
        /// </summary>
        public ImageSource ImageSource
        {
            set
            {
                SetValue(ImageSourceProperty, value);
            }

            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
        }

        public ImageSource FocusedImageSource
        {
            set
            {
                SetValue(FocusedImageSourceProperty, value);
            }

            get
            {
                return (ImageSource)GetValue(FocusedImageSourceProperty);
            }
        }

        public ImageSource PressedImageSource
        {
            set
            {
                SetValue(PressedImageSourceProperty, value);
            }

            get
            {
                return (ImageSource)GetValue(PressedImageSourceProperty);
            }
        }

        /// <summary>
        /// Returns 0 when unset, per the registered default.
        /// </summary>
        public double ImageWidth
        {
            set
            {
                SetValue(ImageWidthProperty, value);
            }

            get
            {
                return (double)GetValue(ImageWidthProperty);
            }
        }

        public double ImageHeight
        {
            set
            {
                SetValue(ImageHeightProperty, value);
            }

            get
            {
                return (double)GetValue(ImageHeightProperty);
            }
        }

        public Thickness ImageMargin
        {
            set
            {
                SetValue(ImageMarginProperty, value);
            }

            get
            {
                return (Thickness)GetValue(ImageMarginProperty);
            }
        }

        public double TextMaxWidth
        {
            set
            {
                SetValue(TextMaxWidthProperty, value);
            }

            get
            {
                return (double)GetValue(TextMaxWidthProperty);
            }
        }

        /// <summary>
        /// A bool flag with no change callback; flipping it only alters what bound templates read.
        /// </summary>
        public bool ToShowBackground
        {
            set
            {
                SetValue(ToShowBackgroundProperty, value);
            }

            get
            {
                return (bool)GetValue(ToShowBackgroundProperty);
            }
        }

        public double BackgroundWidth
        {
            set
            {
                SetValue(BackgroundWidthProperty, value);
            }

            get
            {
                return (double)GetValue(BackgroundWidthProperty);
            }
        }

        public double BackgroundHeight
        {
            set
            {
                SetValue(BackgroundHeightProperty, value);
            }

            get
            {
                return (double)GetValue(BackgroundHeightProperty);
            }
        }

        /// <summary>
        /// Returns a uniform zero radius when unset.
        /// </summary>
        public CornerRadius BackgroundCornerRadius
        {
            set
            {
                SetValue(BackgroundCornerRadiusProperty, value);
            }

            get
            {
                return (CornerRadius)GetValue(BackgroundCornerRadiusProperty);
            }
        }

        /// <summary>
        /// The last wrapper, again a plain GetValue/SetValue pair with no validation or coercion.
        /// </summary>
        public Thickness BackgroundMargin
        {
            set
            {
                SetValue(BackgroundMarginProperty, value);
            }

            get
            {
                return (Thickness)GetValue(BackgroundMarginProperty);
            }
        }
        #endregion

    }
}
