// Stand-in for Telerik's RadTransitionControl (Telerik UI for WPF is not served here): a plain
// ContentControl that shows its content without a transition.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadTransitionControl : ContentControl
    {
    }
}
