/*
 * Tests AllTransitions loading from the Transitions folder beside its assembly. One file describes
 * the transitions with type names, the config file marks the selected ones by Uid, and a selected
 * description creates its Transition.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Transitionals;
using WpfClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An empty subclass in this assembly gives CreateTransition a type it must find by full name.
    /// </summary>
    public class FadeTransition : Transition
    {
    }

    public class TransitionsTests
    {
        private static void Write(string fileName, params TransitionDescription[] descriptions)
        {
            using (Stream stream = File.Create(fileName))
                new XmlSerializer(typeof(ObservableCollection<TransitionDescription>)).Serialize(stream, new ObservableCollection<TransitionDescription>(descriptions));
        }

        [Fact]
        public void TheConfiguredTransitionsAreSelectedAndCreated()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(AllTransitions).Assembly.Location), "Transitions");
            Directory.CreateDirectory(folder);
            try
            {
                Write(Path.Combine(folder, "effects.xml"),
                    new TransitionDescription { Uid = "fade", TypeName = typeof(FadeTransition).FullName },
                    new TransitionDescription { Uid = "slide", TypeName = "Effects.Slide" });
                // "gone" has no description. The asserts expect only the two described
                // transitions, with "fade" as the single selected one and "slide" left unselected.
                Write(Path.Combine(folder, AllTransitions.ConfigDefaultName),
                    new TransitionDescription { Uid = "fade", IsSelected = true },
                    new TransitionDescription { Uid = "gone", IsSelected = true });

                AllTransitions transitions = new AllTransitions(AllTransitions.ConfigDefaultName);
                transitions.LoadMinimalConfig();

                TransitionDescription selected = transitions.Items.Single(t => t.IsSelected);
                Assert.Equal("fade", selected.Uid);
                Assert.Equal(2, transitions.Items.Count);
                Assert.IsType<FadeTransition>(selected.CreateTransition());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
