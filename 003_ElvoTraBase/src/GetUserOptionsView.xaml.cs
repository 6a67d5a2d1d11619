using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base;

public partial class GetUserOptionsView : UserControl
{
    public Action<UserOptionVM> OnTextBlockEnter;

    public GetUserOptionsView()
    {
        InitializeComponent();

    }

    public void FocusTextBoxFromUserOption(UserOptionVM aUserOptionToSelect)
    {
        // Find the TextBox belonging to the user option and give it the focus
        var textBox = WPFHelper.GetVisualChildren<TextBox>(this).Where(x => x.Tag == aUserOptionToSelect).SingleOrNull();
        // If no TextBox is tagged with the option, focus stays where it was.
        textBox?.Focus();
    }

    /// <summary>
    /// This runs in the preview phase, before the TextBox handles the key, so Enter in a multi-line
    /// field confirms the option instead of adding a line break.
    /// </summary>
    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // On return press, notify about the user option of the text box
        if (e.Key == Key.Enter || e.Key == Key.Return)
        {
            var textBox = sender as TextBox;
            OnTextBlockEnter?.Invoke(textBox.Tag as UserOptionVM);
            // And dont let the focus system continue handling the return press
            e.Handled = true;
        }
    }
}
