/*
 * Keeps six independent, lazily created objects, one per window kind named by its getter. Each
 * object holds a window size, location, state and a cached flag. A getter creates its object on
 * the first call and returns that same object afterwards, so values written through it last as
 * long as the static fields do. Nothing here clears or replaces them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MID.RevitAddin.Common.Utils
{
    public class FakeAppContext
    {
        /// <summary>
        /// Each field starts null and is filled only by its matching getter, so the six instances
        /// never share state.
        /// </summary>
        private static FakeAppContext insertInstance;
        private static FakeAppContext editInPlaceInstance;
        private static FakeAppContext verifyFamilyInstance;
        private static FakeAppContext generateOutputInstance;
        private static FakeAppContext familyRulesInstance;
        private static FakeAppContext parameterStandardsInstance;

        public Size AddInWindowSize { get; set; }

        public Point AddInWindowLocation { get; set; }

        public FormWindowState AddInWindowState { get; set; }

        /// <summary>
        /// The flag starts false, and the three window values start at their defaults (empty size,
        /// origin point, Normal). Only this flag distinguishes a stored value from an untouched
        /// one.
        /// </summary>
        public bool IsAddInWindowStateCached { get; set; }

        public static FakeAppContext GetInsertInstance()
        {
            if (insertInstance == null)
            {
                insertInstance = new FakeAppContext();
            }

            return insertInstance;
        }

        public static FakeAppContext GetEditInPlaceInstance()
        {
            if (editInPlaceInstance == null)
            {
                editInPlaceInstance = new FakeAppContext();
            }

            return editInPlaceInstance;
        }

        public static FakeAppContext GetVerifyFamilyInstance()
        {
            if (verifyFamilyInstance == null)
            {
                verifyFamilyInstance = new FakeAppContext();
            }

            return verifyFamilyInstance;
        }

        public static FakeAppContext GetGenerateOutputInstance()
        {
            if (generateOutputInstance == null)
            {
                generateOutputInstance = new FakeAppContext();
            }

            return generateOutputInstance;
        }

        public static FakeAppContext GetFamilyRulesInstance()
        {
            if (familyRulesInstance == null)
            {
                familyRulesInstance = new FakeAppContext();
            }

            return familyRulesInstance;
        }

        public static FakeAppContext GetParameterStandardsInstance()
        {
            if (parameterStandardsInstance == null)
            {
                parameterStandardsInstance = new FakeAppContext();
            }

            return parameterStandardsInstance;
        }
    }
}
