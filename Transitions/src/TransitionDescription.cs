namespace WpfClient
{
    using System;
    using System.Linq;
    using Transitionals;

    /// <summary>
    /// One transition of the list, as the Transitions folder's XML files and Transitions.config
    /// keep it.
    /// </summary>
    public class TransitionDescription
    {
        public string Uid { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// The full name of the transition's type, found among the loaded assemblies.
        /// </summary>
        public string TypeName { get; set; }

        public Transition CreateTransition()
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(this.TypeName, false))
                .FirstOrDefault(t => t != null);
            if (type == null)
                throw new TypeLoadException("Transition type not found: " + this.TypeName);
            return (Transition)Activator.CreateInstance(type);
        }
    }
}
