namespace Grouper0700 {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    public class getDeclaratieResult04CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getDeclaratieResult04CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public FICR_IN910101NL01MCCI_MT000300Message Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((FICR_IN910101NL01MCCI_MT000300Message)(this.results[0]));
            }
        }
    }
}
