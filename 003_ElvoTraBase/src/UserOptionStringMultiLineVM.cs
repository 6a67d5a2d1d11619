/*
 * Multi-line string option whose constructor passes the caption and optional value unchanged to
 * its string-option base.
 */
using System.Windows;

namespace ElvoTra.Base;

public class UserOptionStringMultiLineVM : UserOptionStringVM
{
    public UserOptionStringMultiLineVM(string aCaption, string aStringValueOrNull = null) : base(aCaption, aStringValueOrNull)
    {
    }
}
