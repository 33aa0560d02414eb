/*
 * Declares the two support classes behind the Visual Basic My namespace: a console application
 * base and a computer object, both hidden from editor listings. Their constructors are empty, so
 * all setup comes from the Microsoft.VisualBasic base classes.
 */
namespace Cylatia.Services.XMPP.My {

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never), 
     global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "8.0.0.0")]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase {
        public MyApplication() {
        }
    }
    
    
    /// <summary>
    /// Instances of this class expose the base Computer's machine facilities, such as file system,
    /// clock and network, with nothing added here.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never), 
     global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "8.0.0.0")]
    internal class MyComputer : global::Microsoft.VisualBasic.Devices.Computer {
        [global::System.Diagnostics.DebuggerHiddenAttribute(), 
         global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public MyComputer() {
        }
    }
}
