/*
 * Decides at construction whether the application is activated by comparing a product key stored
 * in the current user's registry with a key built from this machine's processor ID and MAC
 * address. A match sets Activated; a missing key, a mismatch or any exception shows a message box
 * and calls Application.Exit, leaving Activated false.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Teacher_On_Demand
{
    class Validation
    {
        public bool Activated { get; private set; }

        public Validation()
        {
            validateKey();
        }
        private void validateKey()// Checks if prod key is correct
        {
            string product_key = "";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Tod\\Mirevio"))
                {
                    if (key != null)
                    {
                        // If KEY is absent, GetValue returns null, so ToString throws and the
                        // registry error path handles it.
                        product_key = key.GetValue("KEY").ToString();
                    }
                    else
                    {
                        MessageBox.Show("Product not activated\nRun activation.exe", "Unactivated", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Application.Exit only asks the message loops to close and then returns,
                        // so the return is needed to skip the key check.
                        Application.Exit();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Accessing Registry\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            try
            {
                // The stored key needs at least 25 characters, with four 4-character groups at
                // offsets 0, 7, 14 and 21. For example, "ABCD - EFGH - IJKL - MNOP" collapses to
                // "ABCDEFGHIJKLMNOP"; a shorter key throws into the validation error path.
                string key = generateMachineKey();
                // remove formatted chars
                product_key = product_key.Substring(0, 4) + product_key.Substring(7, 4) + product_key.Substring(14, 4) + product_key.Substring(21, 4);

                // reverse key
                char[] charArray = product_key.ToCharArray();
                Array.Reverse(charArray);
                // The example reverses to PONMLKJIHGFEDCBA, and Substring(1) drops its first
                // character, leaving 15 characters.
                string reverseKey = new string(charArray).Substring(1);

                // reformat key to match AID
                string product_key_formatted = reverseKey.Substring(0, 4);
                // Runs only for i = 5 and 10, so groups start at 0, 5 and 10 and the characters at
                // 4, 9 and 14 are skipped. The example becomes "ONML - JIHG - EDCB".
                for (int i = 5; i < 12; i = i + 5)
                {
                    product_key_formatted = product_key_formatted + " - " + reverseKey.Substring(i, 4);
                }

                // Only the stored side is uppercased; the machine key is compared exactly as
                // built.
                if (product_key_formatted.ToUpper() != key)
                {
                    MessageBox.Show("Product not activated\nRun activation.exe", "Unactived", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
                else
                {
                    Activated = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error validating software\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private string generateMachineKey()
        {
            string processorId = "";
            string macAddress = "";

            try
            {
                // Get CPU ID
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select ProcessorID From Win32_processor"))
                using (ManagementObjectCollection mbsList = searcher.Get())
                {
                    // Keeps the first 16-character ID. If none has that length, the last one read
                    // remains.
                    foreach (ManagementObject mo in mbsList)
                    {
                        processorId = mo.Properties["processorID"].Value.ToString();
                        if (processorId.Length == 16)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while locating CPU ID\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            try
            {
                // Get MAC Address
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // A 12-digit hex string is a 6-byte address, so the first interface that has
                    // one is used.
                    macAddress = nic.GetPhysicalAddress().ToString();
                    if (macAddress.Length == 12)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while locating MAC address\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Needs at least 16 processor ID and 12 MAC characters, or it throws into
            // validateKey's catch. For example, ID 0123456789ABCDEF and MAC 001122334455 give
            // "EF44 - 6711 - A345".
            return processorId.Substring(14) + macAddress.Substring(8, 2) + " - " + processorId.Substring(6, 2)
                    + macAddress.Substring(2, 2) + " - " + processorId.ElementAt(10) + macAddress.ElementAt(6)
                    + processorId.ElementAt(4) + macAddress.ElementAt(11);
        }
    }
}
