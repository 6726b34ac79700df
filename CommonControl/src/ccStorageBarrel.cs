/*
 * Declares a lookless WPF control that only carries state for its template: four Boolean flags and
 * twelve BitmapSource slots, paired by _T and _F suffixes, all held as dependency properties so
 * styles, bindings and triggers can read and set them. Apart from the static constructor it has no
 * methods, and nothing here links a flag to an image. The static constructor points
 * DefaultStyleKey at this type, so WPF looks up the style keyed by ccStorageBarrel in the theme
 * resources. Without a matching style the control has no template and shows nothing.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace CommonControl
{
    /// <summary>
    /// Derives from Control, so it owns no visual tree of its own; every visual comes from the
    /// ControlTemplate that the default style supplies.
    /// </summary>
    public class ccStorageBarrel : System.Windows.Controls.Control
    {
        #region 属性

 
        /// <summary>
        /// The default of false must stay a bool, because Register rejects a default whose type
        /// differs from typeof(bool) and the type would then fail to initialize. The name string
        /// must equal the wrapper name for XAML to resolve it.
        /// </summary>
        public static readonly DependencyProperty WeighingStateProperty =
            DependencyProperty.Register("WeighingState", typeof(bool), typeof(ccStorageBarrel), new UIPropertyMetadata(false));
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; XAML and bindings set the dependency
        /// property directly, so logic added to this getter or setter would be skipped on those
        /// paths.
        /// </summary>
        public bool WeighingState
        {
            get { return (bool)GetValue(WeighingStateProperty); }
            set { SetValue(WeighingStateProperty, value); }
        }
        /// <summary>
        /// Unlike the other three flags, PORL defaults to true, so a template reads true until a
        /// caller sets false.
        /// </summary>
        public static readonly DependencyProperty PORLProperty =
          DependencyProperty.Register("PORL", typeof(bool), typeof(ccStorageBarrel), new UIPropertyMetadata(true));
        public bool PORL
        {
            get { return (bool)GetValue(PORLProperty); }
            set { SetValue(PORLProperty, value); }
        }

        /// <summary>
        /// First of twelve BitmapSource slots, each defaulting to null; an Image bound to an unset
        /// slot shows nothing.
        /// </summary>
        public static readonly DependencyProperty PScaleImage_TProperty =
         DependencyProperty.Register("PScaleImage_T", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource PScaleImage_T
        {
            get { return ((BitmapSource)GetValue(PScaleImage_TProperty)); }
            set { SetValue(PScaleImage_TProperty, value); }
        }


        public static readonly DependencyProperty PScaleImage_FProperty =
       DependencyProperty.Register("PScaleImage_F", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource PScaleImage_F
        {
            get { return ((BitmapSource)GetValue(PScaleImage_FProperty)); }
            set { SetValue(PScaleImage_FProperty, value); }
        }


        /// <summary>
        /// The L-prefixed pair has the same type and null default as the P-prefixed pair; this
        /// class never reads either, so any choice between them happens outside it.
        /// </summary>
        public static readonly DependencyProperty LScaleImage_TProperty =
     DependencyProperty.Register("LScaleImage_T", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource LScaleImage_T
        {
            get { return ((BitmapSource)GetValue(LScaleImage_TProperty)); }
            set { SetValue(LScaleImage_TProperty, value); }
        }

        public static readonly DependencyProperty LScaleImage_FProperty =
DependencyProperty.Register("LScaleImage_F", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource LScaleImage_F
        {
            get { return ((BitmapSource)GetValue(LScaleImage_FProperty)); }
            set { SetValue(LScaleImage_FProperty, value); }
        }


        public static readonly DependencyProperty PMiddleScaleImage_TProperty =
         DependencyProperty.Register("PMiddleScaleImage_T", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource PMiddleScaleImage_T
        {
            get { return ((BitmapSource)GetValue(PMiddleScaleImage_TProperty)); }
            set { SetValue(PMiddleScaleImage_TProperty, value); }
        }


        public static readonly DependencyProperty PMiddleScaleImage_FProperty =
       DependencyProperty.Register("PMiddleScaleImage_F", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource PMiddleScaleImage_F
        {
            get { return ((BitmapSource)GetValue(PMiddleScaleImage_FProperty)); }
            set { SetValue(PMiddleScaleImage_FProperty, value); }
        }


        public static readonly DependencyProperty LMiddleScaleImage_TProperty =
     DependencyProperty.Register("LMiddleScaleImage_T", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource LMiddleScaleImage_T
        {
            get { return ((BitmapSource)GetValue(LMiddleScaleImage_TProperty)); }
            set { SetValue(LMiddleScaleImage_TProperty, value); }
        }

        public static readonly DependencyProperty LMiddleScaleImage_FProperty =
DependencyProperty.Register("LMiddleScaleImage_F", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource LMiddleScaleImage_F
        {
            get { return ((BitmapSource)GetValue(LMiddleScaleImage_FProperty)); }
            set { SetValue(LMiddleScaleImage_FProperty, value); }
        }

       

        /// <summary>
        /// The ArrowImage and LevelImage pairs are plain storage with no change callback, so
        /// setting one causes only WPF's own invalidation and runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty ArrowImage_TProperty =
    DependencyProperty.Register("ArrowImage_T", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource ArrowImage_T
        {
            get { return ((BitmapSource)GetValue(ArrowImage_TProperty)); }
            set { SetValue(ArrowImage_TProperty, value); }
        }

        public static readonly DependencyProperty ArrowImage_FProperty =
DependencyProperty.Register("ArrowImage_F", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource ArrowImage_F
        {
            get { return ((BitmapSource)GetValue(ArrowImage_FProperty)); }
            set { SetValue(ArrowImage_FProperty, value); }
        }

        public static readonly DependencyProperty LevelImage_TProperty =
        DependencyProperty.Register("LevelImage_T", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource LevelImage_T
        {
            get { return ((BitmapSource)GetValue(LevelImage_TProperty)); }
            set { SetValue(LevelImage_TProperty, value); }
        }

        public static readonly DependencyProperty LevelImage_FProperty =
    DependencyProperty.Register("LevelImage_F", typeof(BitmapSource), typeof(ccStorageBarrel), new UIPropertyMetadata(null));
        public BitmapSource LevelImage_F
        {
            get { return ((BitmapSource)GetValue(LevelImage_FProperty)); }
            set { SetValue(LevelImage_FProperty, value); }
        }

        #region P 卸料阀门
        public static readonly DependencyProperty DischargeValveProperty =
          DependencyProperty.Register("DischargeValve", typeof(bool), typeof(ccStorageBarrel), new UIPropertyMetadata(false));
        public bool DischargeValve
        {
            get { return (bool)GetValue(DischargeValveProperty); }
            set { SetValue(DischargeValveProperty, value); }
        }
        #endregion
      

     
        #region P 低料位
        /// <summary>
        /// LowLevel also defaults to false with no callback, so any visual reaction to it must come
        /// from the template or bindings.
        /// </summary>
        public static readonly DependencyProperty LowLevelProperty =
           DependencyProperty.Register("LowLevel", typeof(bool), typeof(ccStorageBarrel), new UIPropertyMetadata(false));
        public bool LowLevel
        {
            get { return (bool)GetValue(LowLevelProperty); }
            set { SetValue(LowLevelProperty, value); }
        }
        #endregion
        #endregion
        static ccStorageBarrel()
        {
            // A static constructor runs once before the type is first used, so this override is in
            // place before any instance exists; using the class's own Type as the key is what
            // makes the lookup find the ccStorageBarrel style rather than nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccStorageBarrel), new FrameworkPropertyMetadata(typeof(ccStorageBarrel)));
        }

    }
}
