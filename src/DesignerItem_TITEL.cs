/*
 * Holds a diagram title's text and font size in an attached desT object, with fixed fallbacks
 * while none is attached. Setters write through and raise change notifications so bound views
 * refresh; border thickness is derived from the size.
 */
using System;
using System.Windows;
using System.ComponentModel;


namespace DiagramDesigner
{
    [Serializable]
    public class DesignerItem_TITEL : DesignerItem, INotifyPropertyChanged
    {
        static DesignerItem_TITEL()
        {
            // Makes WPF look up a default style keyed on this type instead of the base item's
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem_TITEL), new FrameworkPropertyMetadata(typeof(DesignerItem_TITEL)));
        }
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }


        public desT designsettings { get; set; }

        public string Text
        {
            get
            { 
                if (designsettings != null)
                {
                    return designsettings.Text;
                }
                return "??????";
            }
            set
            {
                if (designsettings != null)
                {
                    designsettings.Text = value;
                }
                // Raised even without settings, so bindings reread the placeholder.
                OnPropertyChanged(new PropertyChangedEventArgs("Text"));
            }
        }

        public double FSize
        {
            get
            {
                if (designsettings != null)
                {
                    return designsettings.Size;
                }
                return 20;
            }
            set
            {
                if (designsettings != null)
                {
                    designsettings.Size = value;
                }
                OnPropertyChanged(new PropertyChangedEventArgs("FSize"));
                // BorderSize is computed from Size, so it must be re-announced.
                OnPropertyChanged(new PropertyChangedEventArgs("BorderSize"));

            }
        }
        public double BorderSize
        {
            get
            {
                if (designsettings != null)
                {
                    // Example: size 24 gives 4; without settings the border is 2.
                    return designsettings.Size/ 6;
                }
                return 2;
            }
            // Assigned values are discarded; the border follows the size.
            set
            {
            }
        }

    }

}
