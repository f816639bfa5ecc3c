/*
 * Contacts the server named in the application settings in three ways, all started by the
 * constructor: a GET that reads a JSON games list, a form-encoded POST, and a file download. Each
 * HTTP method creates and disposes its own HttpClient with its base address taken from the
 * ServerAddress setting, so request paths are relative to it. Failures on every path are shown to
 * the user in message boxes instead of being returned or thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Teacher_On_Demand
{
    class ServerComm
    {
        /// <summary>
        /// Starts the GET, then the POST, then the download. Each async method runs only up to its
        /// first await before control returns here, so the requests can overlap and the constructor
        /// finishes before any outcome is known.
        /// </summary>
        public ServerComm()
        {
            getFromServer();
            postToServer();
            downloadFromServer();
        }
        private async Task postToServer()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // A malformed ServerAddress makes the Uri constructor throw, and the catch
                    // below handles it.
                    client.BaseAddress = new Uri(Properties.Settings.Default.ServerAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


                    // Sent as the single field value=string in an
                    // application/x-www-form-urlencoded body.
                    var values = new Dictionary<string, string>
                            {
                               { "value", "string" }
                            };
                    using (var content = new FormUrlEncodedContent(values))
                    using (HttpResponseMessage response = await client.PostAsync("api/values", content))
                    {
                        // A non-success status does not throw, so it gets its own message box;
                        // transport errors and timeouts reach the catch instead.
                        if (response.IsSuccessStatusCode)
                        {
                            string res = response.Content.ReadAsStringAsync().Result;
                        }
                        else
                        {
                            MessageBox.Show("Error posting from server", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Server connection failed\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private async Task getFromServer()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Properties.Settings.Default.ServerAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    using (HttpResponseMessage response = await client.GetAsync("api/1/games/list"))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // ReadAsAsync deserializes the JSON body into a list of GamesList; a
                            // body that does not fit that shape throws into the catch.
                            await response.Content.ReadAsAsync<List<GamesList>>();
                        }
                        else
                        {
                            MessageBox.Show("Error getting from server", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Server connection failed\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private void downloadFromServer()
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    client.DownloadProgressChanged += progressChanged;
                    client.DownloadFileCompleted += downloadComplete;
                    // DownloadFileAsync returns once the transfer starts and saves to a file named
                    // dir under the current working directory. The catch sees only errors raised
                    // while starting; the outcome arrives later in downloadComplete.
                    client.DownloadFileAsync(new System.Uri(Properties.Settings.Default.DownloadAddress), "dir");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting from server\nError: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private void progressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
        }
        private void downloadComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                // A cancelled download has no Error, so the null-conditional yields null and the
                // text ends after "Error: ".
                MessageBox.Show("Error getting from server\nError: " + e.Error?.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Download Complete");
            }
        }
    }
}
