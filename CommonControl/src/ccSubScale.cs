/*
 * Declares a lookless WPF control that holds four Boolean flags, value and caption strings, and
 * six BitmapSource slots as dependency properties for its template, and adds a ScaleClick event.
 * Values are stored as strings and are never parsed or checked here. The static constructor
 * selects the ccSubScale style from the theme resources. When WPF applies that style's template,
 * OnApplyTemplate looks up the element named PART_Body and hooks its left mouse button press,
 * which raises ScaleClick. Click reporting therefore works only after a template with a Grid named
 * PART_Body has been applied.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace CommonControl
{
    /// <summary>
    /// All visuals come from the template; the class stores values and turns a press on one
    /// template part into an event.
    /// </summary>
    public class ccSubScale : System.Windows.Controls.Control
    {
        #region 属性
        public static readonly DependencyProperty PORLProperty =
          DependencyProperty.Register("PORL", typeof(bool), typeof(ccSubScale), new UIPropertyMetadata(true));
        public bool PORL
        {
            get { return (bool)GetValue(PORLProperty); }
            set { SetValue(PORLProperty, value); }
        }
        public static readonly DependencyProperty WeighingStateProperty =
           DependencyProperty.Register("WeighingState", typeof(bool), typeof(ccSubScale), new UIPropertyMetadata(false));
        public bool WeighingState
        {
            get { return (bool)GetValue(WeighingStateProperty); }
            set { SetValue(WeighingStateProperty, value); }
        }
        #region P 出料
        /// <summary>
        /// ArrowToBucket and ArrowToMiddleBucket are independent flags that both default to false.
        /// Nothing here keeps them exclusive, so both may be true at once.
        /// </summary>
        public static readonly DependencyProperty ArrowToBucketProperty =
           DependencyProperty.Register("ArrowToBucket", typeof(bool), typeof(ccSubScale), new UIPropertyMetadata(false));
        public bool ArrowToBucket
        {
            get { return (bool)GetValue(ArrowToBucketProperty); }
            set { SetValue(ArrowToBucketProperty, value); }
        }
        #endregion
        #region P 出料
        public static readonly DependencyProperty ArrowToMiddleBucketProperty =
           DependencyProperty.Register("ArrowToMiddleBucket", typeof(bool), typeof(ccSubScale), new UIPropertyMetadata(false));
        public bool ArrowToMiddleBucket
        {
            get { return (bool)GetValue(ArrowToMiddleBucketProperty); }
            set { SetValue(ArrowToMiddleBucketProperty, value); }
        }
        #endregion
        #region P 当前正在进行的投料,物料序号显示
        /// <summary>
        /// MaterialNo starts as an empty string rather than null, so a TextBlock bound to it shows
        /// blank text until a value is set.
        /// </summary>
        public static readonly DependencyProperty MaterialNoProperty =
            DependencyProperty.Register("MaterialNo", typeof(string), typeof(ccSubScale), new UIPropertyMetadata(""));
        public string MaterialNo
        {
            get { return ((string)GetValue(MaterialNoProperty)); }
            set { SetValue(MaterialNoProperty, value); }
        }
        #endregion

        #region P 设定
        /// <summary>
        /// SettingValue, WeighingValue and ScaleValue are strings that default to "0". The control
        /// does no arithmetic on them, so formatting and parsing are the caller's job. Each default
        /// must stay a string, or registration throws.
        /// </summary>
        public static readonly DependencyProperty SettingValueProperty =
           DependencyProperty.Register("SettingValue", typeof(string), typeof(ccSubScale), new UIPropertyMetadata("0"));
        public string SettingValue
        {
            get { return ((string)GetValue(SettingValueProperty)); }
            set { SetValue(SettingValueProperty, value); }
        }
        #endregion
        #region P 剩余量
        public static readonly DependencyProperty WeighingValueProperty =
          DependencyProperty.Register("WeighingValue", typeof(string), typeof(ccSubScale), new UIPropertyMetadata("0"));
        public string WeighingValue
        {
            get { return ((string)GetValue(WeighingValueProperty)); }
            set { SetValue(WeighingValueProperty, value); }
        }
        #endregion
        #region P 卸料量
        public static readonly DependencyProperty ScaleValueProperty =
          DependencyProperty.Register("ScaleValue", typeof(string), typeof(ccSubScale), new UIPropertyMetadata("0"));
        public string ScaleValue
        {
            get { return ((string)GetValue(ScaleValueProperty)); }
            set { SetValue(ScaleValueProperty, value); }
        }
        #endregion
       
      
        /// <summary>
        /// Six BitmapSource slots default to null. The control never reads them, so any switch
        /// between the _T and _F images has to happen in the template or in bindings.
        /// </summary>
        public static readonly DependencyProperty PScaleImage_TProperty =
         DependencyProperty.Register("PScaleImage_T", typeof(BitmapSource), typeof(ccSubScale), new UIPropertyMetadata(null));
        public BitmapSource PScaleImage_T
        {
            get { return ((BitmapSource)GetValue(PScaleImage_TProperty)); }
            set { SetValue(PScaleImage_TProperty, value); }
        }

        public static readonly DependencyProperty PScaleImage_FProperty =
DependencyProperty.Register("PScaleImage_F", typeof(BitmapSource), typeof(ccSubScale), new UIPropertyMetadata(null));
        public BitmapSource PScaleImage_F
        {
            get { return ((BitmapSource)GetValue(PScaleImage_FProperty)); }
            set { SetValue(PScaleImage_FProperty, value); }
        }

        public static readonly DependencyProperty LScaleImage_TProperty =
      DependencyProperty.Register("LScaleImage_T", typeof(BitmapSource), typeof(ccSubScale), new UIPropertyMetadata(null));
        public BitmapSource LScaleImage_T
        {
            get { return ((BitmapSource)GetValue(LScaleImage_TProperty)); }
            set { SetValue(LScaleImage_TProperty, value); }
        }

        public static readonly DependencyProperty LScaleImage_FProperty =
DependencyProperty.Register("LScaleImage_F", typeof(BitmapSource), typeof(ccSubScale), new UIPropertyMetadata(null));
        public BitmapSource LScaleImage_F
        {
            get { return ((BitmapSource)GetValue(LScaleImage_FProperty)); }
            set { SetValue(LScaleImage_FProperty, value); }
        }

       

        public static readonly DependencyProperty ArrowImage_TProperty =
    DependencyProperty.Register("ArrowImage_T", typeof(BitmapSource), typeof(ccSubScale), new UIPropertyMetadata(null));
        public BitmapSource ArrowImage_T
        {
            get { return ((BitmapSource)GetValue(ArrowImage_TProperty)); }
            set { SetValue(ArrowImage_TProperty, value); }
        }

        public static readonly DependencyProperty ArrowImage_FProperty =
DependencyProperty.Register("ArrowImage_F", typeof(BitmapSource), typeof(ccSubScale), new UIPropertyMetadata(null));
        public BitmapSource ArrowImage_F
        {
            get { return ((BitmapSource)GetValue(ArrowImage_FProperty)); }
            set { SetValue(ArrowImage_FProperty, value); }
        }

        #region P 物料编号标签
        /// <summary>
        /// The four Lable properties are caption strings kept apart from the values above, each
        /// defaulting to empty. The spelling Lable is part of the registered name, so XAML and
        /// bindings must use it exactly.
        /// </summary>
        public static readonly DependencyProperty LableMaterialNoProperty =
            DependencyProperty.Register("LableMaterialNo", typeof(string), typeof(ccSubScale), new UIPropertyMetadata(""));
        public string LableMaterialNo
        {
            get { return ((string)GetValue(LableMaterialNoProperty)); }
            set { SetValue(LableMaterialNoProperty, value); }
        }
        #endregion

        #region P 剩余
        public static readonly DependencyProperty LableRemainingProperty =
           DependencyProperty.Register("LableRemaining", typeof(string), typeof(ccSubScale), new UIPropertyMetadata(""));
        public string LableRemaining
        {
            get { return ((string)GetValue(LableRemainingProperty)); }
            set { SetValue(LableRemainingProperty, value); }
        }
        #endregion
        #region P 称重计量
        public static readonly DependencyProperty LableWeighingProperty =
            DependencyProperty.Register("LableWeighing", typeof(string), typeof(ccSubScale), new UIPropertyMetadata(""));
        public string LableWeighing
        {
            get { return ((string)GetValue(LableWeighingProperty)); }
            set { SetValue(LableWeighingProperty, value); }
        }
        #endregion
        #region P 设定
        public static readonly DependencyProperty LableSettingProperty =
           DependencyProperty.Register("LableSetting", typeof(string), typeof(ccSubScale), new UIPropertyMetadata(""));
        public string LableSetting
        {
            get { return ((string)GetValue(LableSettingProperty)); }
            set { SetValue(LableSettingProperty, value); }
        }
        #endregion
        
        #endregion

        #region  事件
        /// <summary>
        /// Handlers receive a single int, and the only place that raises the event passes 1.
        /// </summary>
        public delegate void ScaleClickArgs(int ScaleNo);//声明标准委托
        /// <summary>
        /// 称重斗单击事件,可用于更新详细数据
        /// </summary>
        public event ScaleClickArgs ScaleClick;
        #endregion

        /// <summary>
        /// Holds the PART_Body grid found when the template was applied, or null when the template
        /// has no such element.
        /// </summary>
        private System.Windows.Controls.Grid pBody;
        static ccSubScale()
        {
            // Keying the default style by this type lets WPF apply the ccSubScale style; without
            // it the control gets no default template, and OnApplyTemplate finds no PART_Body.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccSubScale), new FrameworkPropertyMetadata(typeof(ccSubScale)));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            try
            {
                // GetTemplateChild returns null when no element has that name, and the direct cast
                // throws if the named element is not a Grid. The surrounding catch swallows that
                // exception, so the click is left unhooked and no error is shown.
                pBody = (System.Windows.Controls.Grid)this.GetTemplateChild("PART_Body");
                if (pBody != null)
                {
                    // The handler is attached to the Grid, so presses register only where the Grid
                    // hit-tests: areas with a non-null Background or with child content.
                    pBody.MouseLeftButtonDown += new MouseButtonEventHandler(pBody_MouseLeftButtonDown);
                }
            }
            catch
            {

            }
           
        }

        /// <summary>
        /// The event is not marked handled, so the press keeps bubbling to ancestors after
        /// ScaleClick runs.
        /// </summary>
        private void pBody_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Skips raising when no handler is subscribed, because invoking a null event would
            // throw NullReferenceException.
            if (ScaleClick != null)
            {
                // ScaleNo is the literal 1 and no property of this instance feeds it, so a
                // subscriber listening to several of these controls cannot tell them apart by this
                // argument alone.
                ScaleClick(1);
            }
        }
    }
}
