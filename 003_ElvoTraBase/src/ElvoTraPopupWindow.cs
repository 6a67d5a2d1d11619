/*
 * Declares an internal window type that adds no members to ElvoTraWindow.
 */
namespace ElvoTra.Base
{
    internal class ElvoTraPopupWindow : ElvoTraWindow
    {
    }
}
