// Stand-in for Dragablz.TabablzControl: the tab control that PointOfSale.xaml.cs casts its sender to.
// The code uses it as a plain tab control (SelectedIndex), so it is WPF's TabControl without tear-off.
using System.Windows.Controls;

namespace Dragablz {
    public class TabablzControl : TabControl {
    }
}
