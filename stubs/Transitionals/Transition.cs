// Stand-in for the Transitionals library, which can't be had here. A transition animates nothing:
// Transition sits on no WPF base, so a description can create one without WPF.
using System;
using System.Collections.ObjectModel;

namespace Transitionals
{
    public abstract class Transition
    {
    }

    public class RandomTransitionSelector
    {
        public TimeSpan TransitionDuration { get; set; }
        public ObservableCollection<Transition> Transitions { get; set; }
    }
}
