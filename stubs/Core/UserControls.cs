// Stand-in for the host application's Core.UserControls: the view base class, enum converters,
// the select-item window and the connection options.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Core.Lib.Interface;

namespace Core.UserControls
{
    public class ViewControl : UserControl, IViewWithClosing
    {
        public Func<bool> CanClose { get; set; }

        public Func<object> Dispose { get; set; }

        public bool IsActive { get; set; }

        object IView.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }
    }

    /// <summary>Visible when the bound value is the enum value named by the converter parameter.</summary>
    public class EnumToVisibilityConverter<TEnum> : IValueConverter where TEnum : struct
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Matches(value, parameter) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;

        protected static bool Matches(object value, object parameter)
        {
            if (!(value is TEnum current) || parameter == null)
            {
                return false;
            }

            return parameter is TEnum expected
                ? current.Equals(expected)
                : Enum.TryParse(parameter.ToString(), out TEnum parsed) && current.Equals(parsed);
        }
    }

    /// <summary>Collapsed when the bound value is the enum value named by the converter parameter.</summary>
    public class InvertedEnumToVisibilityConverter<TEnum> : EnumToVisibilityConverter<TEnum> where TEnum : struct
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Matches(value, parameter) ? Visibility.Collapsed : Visibility.Visible;
    }
}

namespace Core.UserControls.Dialogs
{
    public enum ConnectionEnum
    {
        Normal,
        Fb14Forced
    }
}

namespace Core.UserControls.SelectItemWindowServices
{
    public class SelectableItem
    {
        public static readonly SelectableItem Empty = new SelectableItem(string.Empty, null);

        public SelectableItem(string displayName, object value)
        {
            this.DisplayName = displayName;
            this.Value = value;
        }

        public string DisplayName { get; }

        public object Value { get; }
    }

    public interface ISelectItemWindowService
    {
        SelectableItem ShowDialog(List<SelectableItem> items, string captionXPath, Window owner);
    }
}
