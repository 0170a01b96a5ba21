using System;

using Android.Webkit;
using Java.Util.Concurrent;
using Android.Util;
using Java.Interop;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Lets native code read the value of a JavaScript expression from a WebView by blocking until
    /// the page calls back through setValue.
    /// </summary>
    public class SynchronousJavascriptInterface : Java.Lang.Object
    {
        const string TAG = "SynchronousJavascriptInterface";

        const string interfaceName = "SynchJS";

        CountDownLatch latch;

        string returnValue;

        public SynchronousJavascriptInterface() { }

        public string getJSValue(WebView webView, string expression)
        {
            // A fresh latch per call, so a late callback from an earlier call counts down the new
            // one and can return the wrong value.
            latch = new CountDownLatch(1);

            // note - wrapping the expression in string-concatenation plus and try-catch to return something back
            //
            var js = "javascript:" + interfaceName +
                ".setValue((function(){try{return " + expression + "+\"\";}catch(js_eval_err){return '';}})());";

            webView.LoadUrl(js);

            try
            {
                // block (for a max timeout) until the JS side calls our @Export callback..
                //
                // Without the callback within the second there is no current value.
                if (latch.Await(1, TimeUnit.Seconds))
                {
                    return returnValue;
                }
            }
            catch (Java.Lang.InterruptedException ex)
            {
                Log.Error(TAG, "Interrupted", ex);
            }

            return null;
        }

        /**
         * This method is called by the JS in the WebView (through our synchronised JS calling code above).
         * 
         * Note - the Export attribute exposes this method to the JS it is injected into.
         */
        [Export]
        public void setValue(string value)
        {
            // The field is written before counting down, so the waiting thread sees this value
            // after it wakes.
            returnValue = value;

            try
            {
                latch.CountDown();
            }
            catch (Exception) { }
        }

        public string getInterfaceName()
        {
            return interfaceName;
        }
    }
}
