using System;
using MEFEditor;
using System.ComponentModel.Composition;

namespace UserExtensions
{
    class TestingInEditor
    {
        /// <summary>
        ///     This Composition Point tests the Diagnostic Extension Definition and Drawing
        ///     The result should be following:
        ///         One instance of the Diagnostic should be created with the Result of 2
        ///         The instance should have a list of two instances
        ///                     one complex instance of the Type TestComp1
        ///                     one complex instance of the Type TestComp2
        ///        The Drawing should function as follows:
        ///         The first StackPanel element should display the measured milliseconds
        ///         The second StackPanel element should display a Canvas framework element
        /// </summary>
        [CompositionPoint()]
        private void JoinDisplay()
        {
            // TestComp1 holds only imports and TestComp2 only exports, so the drawing shows one
            // import component linked to one export component.
            TestComp1 comp1 = new TestComp1();
            TestComp2 comp2 = new TestComp2();

            Diagnostic diag = new Diagnostic();
            // Both components are passed in a single call, so the returned count is 2 and the
            // stored list holds both instances.
            diag.Accept(comp1, comp2);
        }

        /// <summary>
        ///     This Composition Point tests the Diagnostic Extension Definition's runtime capabilities
        ///     The result should be following:
        ///         One instance of the Diagnostic is created
        ///         Its runtime should be measured inside the runtime display
        /// </summary>
        [CompositionPoint()]
        private void MeasureCycle()
        {
            Diagnostic diag = new Diagnostic();
            // Only the span between Start and Stop is measured; the constructor runs before the
            // watch starts.
            diag.Start();
            // slow cycle
            for (int i = 0; i < 100; i++)
            {
                // The loop exists only to give the watch some measurable work between Start and
                // Stop.
                new Object();
            }

            diag.Stop();
        }
    }

    class TestComp1
    {
        [Import]
        public String testImp1 = null;
        [Import]
        public String testImp2 = null;
    }

    class TestComp2
    {
        [Export]
        public String testExp1 = "ExporetedVal1";
        [Export]
        public String testExp2 = "ExportedVal2";
    }
}
