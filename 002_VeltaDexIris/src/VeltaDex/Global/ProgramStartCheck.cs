using System;
using System.Collections.Generic;
using System.Text;
using VeltaDex;
using System.Windows.Forms;
using System.Reflection;

namespace VeltaDex.Global {
    public static class ProgramStartCheck {
        /// <summary>
        /// Any entry-assembly build number other than 1 counts as a test build. This only warns and
        /// never stops startup.
        /// </summary>
        public static void CheckOfficialRelease() {
            Assembly asm = Assembly.GetEntryAssembly();
            if ( asm.GetName().Version.Build != 1 ) {
                MessageBox.Show( "The software you are running right now is NOT officially released by Northwind Imaging." + Environment.NewLine +
                                 "It is for test purpose only." + Environment.NewLine +
                                 "Please do NOT redistribute this software.", "Test Software Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
        }

        public static void FrameworkVersionCheck() {
            //First we build the base dictionary
            bool versionMismatchDetected = false;
            StringBuilder sb = new StringBuilder();
            Dictionary<string, Version> checkAssemblyList = new Dictionary<string, Version>();
            Assembly curAsm = Assembly.GetEntryAssembly();
            AssemblyName[] refAsms = curAsm.GetReferencedAssemblies(); //Get its direct dependencies
            foreach ( AssemblyName refAsm in refAsms ) {
                string asmName = refAsm.Name.ToLower();
                // Only these three references are checked. The name is lowercased for the test,
                // but it is stored with its own case. ContainsKey below is case-sensitive against
                // the loaded assembly names.
                if ( asmName == "veltadex" || asmName == "cpptypes" || asmName == "usbwrapper" ) {
                    checkAssemblyList.Add( refAsm.Name, refAsm.Version ); //Add to the list of assemblies to check
                    try {
                        // Forces the reference to load so that its loaded version shows up in the
                        // AppDomain scan below. A load failure is only reported, and the check
                        // goes on.
                        AppDomain.CurrentDomain.Load( refAsm );
                    } catch ( Exception ex ) {
                        MessageBox.Show( ex.Message, "Load Assembly Failure!" );
                    }
                }
            }

            //Get a list of assemblies loaded to main AppDomain
            Assembly[] loadedAsms = AppDomain.CurrentDomain.GetAssemblies();
            foreach ( Assembly asm in loadedAsms ) { //Check for each assembly in the AppDoamin
                AssemblyName asmName = asm.GetName(); //Each assembly's name and version
                if ( checkAssemblyList.ContainsKey( asmName.Name ) ) { //If it is in the checking list
                    // Version's != compares by value, so equal version numbers never count as a
                    // mismatch.
                    if ( checkAssemblyList[ asmName.Name ] != asmName.Version ) { //Report a mismatch if version number does not match
                        versionMismatchDetected = true;
                        sb.AppendLine( asmName.Name + ": Reference [" + checkAssemblyList[ asmName.Name ].ToString() + "], Loaded [" + asmName.Version.ToString() + "]" );
                    }
                }
            }
            if ( versionMismatchDetected == true ) { //Give a warning for mismatch and ask if we want to abort
                sb.AppendLine();
                sb.AppendLine( "Warning:" );
                sb.AppendLine( "  The application might have unexpected behavior due to the mismatch!" );
                sb.AppendLine( "  Reinstallation of the application might fix the problem." );
                sb.AppendLine( "  Do you want to exit the application now?" );
                DialogResult message = MessageBox.Show( sb.ToString(), "Framework Version Mismatch!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning );
                if ( message == DialogResult.Yes ) {
                    // Exits with code -1 only when the user answers Yes. No lets the application
                    // carry on despite the mismatch.
                    Environment.Exit( -1 );
                }
            }
        }
    }

}
