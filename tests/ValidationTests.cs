/*
 * Tests how Validation refuses a product key by writing the value KEY under HKEY_CURRENT_USER,
 * constructing Validation on the MessageBoxes thread, then checking the boxes it showed and
 * Activated. withKey restores the previous value afterwards and removes Software\Tod when the test
 * created it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Xunit;

namespace Teacher_On_Demand.Tests
{
    public class ValidationTests
    {
        private const string keyPath = "Software\\Tod\\Mirevio";

        [Fact]
        public void noKeyIsRefused()
        {
            Validation validation = null;
            List<string> shown = withKey(null, () => validation = new Validation());

            Assert.Equal(new[] { "Product not activated\nRun activation.exe" }, shown);
            Assert.False(validation.Activated);
        }

        [Fact]
        public void keyThatCannotBeCheckedIsRefused()
        {
            Validation validation = null;
            List<string> shown = withKey("ABCD - EFGH - IJKL - MNOP", () => validation = new Validation());

            Assert.Equal(2, shown.Count);
            Assert.StartsWith("Error while locating CPU ID\nError: ", shown[0]);
            Assert.StartsWith("Error validating software\nError: ", shown[1]);
            Assert.False(validation.Activated);
        }

        // Sets the product key (none when value is null) for one run, then leaves the registry as it was.
        private static List<string> withKey(string value, Action start)
        {
            // GetValue gives null when the key or value is missing, so setKey(found) then leaves
            // no key.
            object found = Registry.GetValue("HKEY_CURRENT_USER\\" + keyPath, "KEY", null);
            bool todFound;
            using (RegistryKey tod = Registry.CurrentUser.OpenSubKey("Software\\Tod"))
            {
                todFound = tod != null;
            }
            try
            {
                setKey(value);
                // A done test that is true at once ends the wait straight away; boxes shown during
                // the constructor, plus any in the following second, are still recorded.
                return MessageBoxes.answer(start, shown => true);
            }
            finally
            {
                setKey(found);
                if (!todFound)
                {
                    // Creating Mirevio also creates Software\Tod, so it is removed only if it was
                    // absent before.
                    Registry.CurrentUser.DeleteSubKeyTree("Software\\Tod", false);
                }
            }
        }

        private static void setKey(object value)
        {
            Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            if (value != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    key.SetValue("KEY", value);
                }
            }
        }
    }
}
