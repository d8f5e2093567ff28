using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace TemplateSystem
{
    /// <summary>
    /// Base of the template plug-ins, the DLLs of the Templates folder beside the program. A
    /// playlist names one as template://Name/key:value/...
    /// </summary>
    public abstract class Template
    {
        private static readonly Dictionary<string, Type> templateTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Held so that the refreshing timer isn't collected.
        /// </summary>
        private System.Threading.Timer prepareTimer;

        /// <summary>
        /// Keeps the template types of the Templates folder's DLLs, by their names. A DLL that
        /// can't be loaded is passed over.
        /// </summary>
        public static void LoadTemplatesAssemblies()
        {
            string folder = Path.Combine(System.Windows.Forms.Application.StartupPath, "Templates");
            if (!Directory.Exists(folder))
                return;

            foreach (string file in Directory.GetFiles(folder, "*.dll", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                        if (type.IsSubclassOf(typeof(Template)) && !type.IsAbstract)
                            templateTypes[type.Name] = type;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Makes the template of that name with those parameters; an unknown name throws.
        /// </summary>
        public static Template Create(string name, Dictionary<string, string> parameters)
        {
            Type type;
            if (!templateTypes.TryGetValue(name, out type))
                throw new ArgumentException("Unknown template: " + name);

            Template template = (Template)Activator.CreateInstance(type);
            template.Parameters = parameters;
            return template;
        }

        public event EventHandler Completed;
        public event EventHandler<WarningEventArgs> Warning;

        protected Dictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Milliseconds between refreshes of the template's data; 0 refreshes never.
        /// </summary>
        public int PrepareEvery { get; set; }

        public FrameworkElement Content { get; private set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Prepares the data, builds Content on the dispatcher's thread and then refreshes the data
        /// every PrepareEvery milliseconds.
        /// </summary>
        public void InitContent(Dispatcher dispatcher)
        {
            Prepare();
            Content = (FrameworkElement)dispatcher.Invoke(DispatcherPriority.Background, new Func<FrameworkElement>(CreateContent));
            IsInitialized = true;
            if (PrepareEvery > 0)
                prepareTimer = new System.Threading.Timer(state => Refresh(), null, PrepareEvery, PrepareEvery);
        }

        private void Refresh()
        {
            try
            {
                Prepare();
            }
            catch (Exception ex)
            {
                OnWarning("Template data could not be refreshed", ex);
            }
        }

        /// <summary>
        /// Loads or refreshes the template's data, off the dispatcher's thread.
        /// </summary>
        protected virtual void Prepare()
        {
        }

        /// <summary>
        /// Builds the template's content; runs on the dispatcher's thread.
        /// </summary>
        protected abstract FrameworkElement CreateContent();

        /// <summary>
        /// Begins a turn on screen, which the template ends by calling OnCompleted.
        /// </summary>
        public abstract void Start();

        protected void OnCompleted()
        {
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }

        protected void OnWarning(string warning, Exception exception)
        {
            if (Warning != null)
                Warning(this, new WarningEventArgs(warning, exception));
        }
    }
}
