/*
 * Registers the add-in under the task ID "EBDXHCommand" and keeps the single loaded instance in a
 * static field. When it runs, it attaches handlers for reload and unload events and returns 0.
 */
using System;
using Bentley.MstnPlatformNET;
namespace milavan.BIMDesign.XH
{
    [AddIn(MdlTaskID = "EBDXHCommand")]
    sealed class AddIn : Bentley.MstnPlatformNET.AddIn
    {
        /// <summary>
        /// Set by the private constructor, so it holds the instance the platform loaded. It stays
        /// null until that constructor has run.
        /// </summary>
        public static new AddIn Addin;
        private AddIn(IntPtr mdlDesc)
            : base(mdlDesc)
        {
            Addin = this;
        }

        protected override int Run(String[] commandLine)
        {
            // Handlers are attached in Run rather than in the constructor.
            this.ReloadEvent += new Bentley.MstnPlatformNET.AddIn.ReloadEventHandler(MSCEAddinCommand_ReloadEvent);
            this.UnloadedEvent += new Bentley.MstnPlatformNET.AddIn.UnloadedEventHandler(MSCEAddinCommand_UnloadedEvent);
            return 0;
        }

        private void MSCEAddinCommand_ReloadEvent(Bentley.MstnPlatformNET.AddIn sender, Bentley.MstnPlatformNET.AddIn.ReloadEventArgs eventArgs)
        {

        }

        private void MSCEAddinCommand_UnloadedEvent(Bentley.MstnPlatformNET.AddIn sender, Bentley.MstnPlatformNET.AddIn.UnloadedEventArgs eventArgs)
        {

        }

        protected override void OnUnloading(UnloadingEventArgs eventArgs)
        {
            base.OnUnloading(eventArgs);
        }
        static private System.Resources.ResourceManager resourceManager
        {
            get { return milavan.BIMDesign.XH.Properties.Resources.ResourceManager; }
        }
    }

}
