// Stand-in for DevExpress.Data's selection event of the grid, with only the members QBNeedles uses.
using System;

namespace DevExpress.Data
{
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
