// Stand-in for the Transitionals library, which can't be had here: TransitionElement shows its
// Content at once, with no animation.
using System.Windows.Controls;

namespace Transitionals.Controls
{
    public class TransitionElement : ContentControl
    {
        public RandomTransitionSelector TransitionSelector { get; set; }
    }
}
