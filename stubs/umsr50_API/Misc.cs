// Stand-in for the device vendor's umsr50_API (not available): converters (umsrDT, image list),
// config attributes (AdminAttribute, ArrayAttribute), logging and umsr50_GUITools.NumTextBox,
// written from the callers in src/.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace umsr50_API.Converter
{
    /// <summary>
    /// A switch-time value. The raw int is the number of seconds since midnight; Text shows it as
    /// hh:mm:ss.
    /// </summary>
    public class umsrDT : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private int _value;

        public int umsrDTValue_int32
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("umsrDTValue_int32"); OnPropertyChanged("Text"); }
        }

        public string Text
        {
            get { return ToText(_value); }
        }

        public static string ToText(int seconds)
        {
            string sign = seconds < 0 ? "-" : "";
            long v = Math.Abs((long)seconds);
            return string.Format("{0}{1:00}:{2:00}:{3:00}", sign, v / 3600, v / 60 % 60, v % 60);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public static class img_resource_tools
    {
        /// <summary>Alternative block images, as paths inside the umsrWPFResource assembly.</summary>
        public static readonly string[] altimglist = { "images/alt1.png", "images/alt2.png", "images/alt3.png" };
    }
}

namespace umsr50_API.Config
{
    public enum AdminLevel { AllAccess, Service, Admin }

    /// <summary>
    /// Who may change a parameter. A property without the attribute gets Default, which is
    /// AllAccess (AttributeCollection returns the public static field Default).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AdminAttribute : Attribute
    {
        public static readonly AdminAttribute AllAccess = new AdminAttribute(AdminLevel.AllAccess);
        public static readonly AdminAttribute Default = AllAccess;

        public AdminAttribute(AdminLevel level) { Level = level; }
        public AdminLevel Level { get; }

        public override bool IsDefaultAttribute() { return Level == AdminLevel.AllAccess; }
        public override bool Equals(object obj) { return obj is AdminAttribute a && a.Level == Level; }
        public override int GetHashCode() { return (int)Level; }
        public static bool operator ==(AdminAttribute a, AdminAttribute b) { return a is null ? b is null : a.Equals(b); }
        public static bool operator !=(AdminAttribute a, AdminAttribute b) { return !(a == b); }
    }

    /// <summary>A parameter the device keeps as an array of Count elements.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ArrayAttribute : Attribute
    {
        public ArrayAttribute(int count) { Count = count; }
        public int Count { get; }
    }
}

namespace umsr50_API.Log
{
    public static class Logging
    {
        public static void LogErr(string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} ERROR {1}", DateTime.Now, message);
        }
    }
}

namespace umsr50_GUITools
{
    /// <summary>A TextBox that takes whole numbers only (digits, a leading minus).</summary>
    public class NumTextBox : TextBox
    {
        public NumTextBox()
        {
            DataObject.AddPastingHandler(this, OnPaste);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!IsValid(Proposed(e.Text))) e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
            base.OnPreviewKeyDown(e);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            if (text == null || !IsValid(Proposed(text))) e.CancelCommand();
        }

        private string Proposed(string input)
        {
            string t = Text ?? "";
            return t.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, input);
        }

        private static bool IsValid(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!(char.IsDigit(text[i]) || (text[i] == '-' && i == 0))) return false;
            }
            return true;
        }
    }
}
