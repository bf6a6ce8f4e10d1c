using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel.Tests
{
    /// <summary>
    /// The image jobs (upload_image, upload_image_dir, upload_procimage_dir, work, ProcessPicture
    /// in start) through Program's own code, the pixel-to-position rule and the results parsing.
    /// The test plays the server's HTTP API and the ML detector. Ports 15640-15659.
    /// </summary>
    [Collection("miriRel")]
    public class ImageTests : IDisposable
    {
        private static ConcurrentQueue<string> log_lines => TestLog.log_lines;
        /// <summary>
        /// Test images copied next to the test binaries; nogeo.JPG is the one without a geotag.
        /// </summary>
        private static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder.
        /// </summary>
        private readonly string work_dir = Directory.CreateTempSubdirectory("imagetests").FullName;


        // The settings files stay: the settings keep reading every file they were given.
        public void Dispose()
        {
            // Subfolders stay; only the files inside them are removed.
            foreach (string file in Directory.GetFiles(work_dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".conf")))
                File.Delete(file);
        }

        /// <summary>
        /// The three settings files of the build in a fresh folder, taldalix.conf with overrides;
        /// the server at the port given, the workflow database and detector folders in the folder.
        /// </summary>
        private FileInfo[] settings(int port, object changes = null)
        {
            // One settings folder per server port, so the tests' database and detector folders do
            // not mix.
            string dir = Directory.CreateDirectory(Path.Combine(work_dir, "settings" + port)).FullName;
            // TALDALIX_SERVER_PORT is the same for every test; the database and detector folders
            // sit inside the settings folder.
            JObject overrides = JObject.FromObject(new
            {
                SERVER_ADDRESS = "http://127.0.0.1:" + port,
                TALDALIX_SERVER_PORT = 15659,
                OnboardSensors = "",
                TELEMETRY_DB = Path.Combine(dir, "telemetry.db"),
                PRIVERIO_InputDir = Path.Combine(dir, "in"),
                PRIVERIO_OutputDir = Path.Combine(dir, "out")
            });
            if (changes != null)
                overrides.Merge(JObject.FromObject(changes));
            // Qualified because this instance method of the same name hides TestWire.settings.
            return TestWire.settings(taldalix: overrides, dir: dir);
        }

        /// <summary>
        /// A copy of a test image in a fresh folder.
        /// </summary>
        private string image(string name, string as_name = "P0430048.JPG")
        {
            // Numbered by the current count of subfolders (settings folders included), so each
            // call makes a new folder and File.Copy never finds its target already there.
            string dir = Directory.CreateDirectory(Path.Combine(work_dir, "images" + Directory.GetDirectories(work_dir).Length)).FullName;
            File.Copy(Path.Combine(data, name), Path.Combine(dir, as_name));
            return Path.Combine(dir, as_name);
        }

        /// <summary>
        /// Plays the ML detector: when the image arrives in its input folder, writes the labels.
        /// </summary>
        private static Task detector(string name, string labels)
        {
            // Folder names are read from the config singleton when detector is called, so the
            // settings in force at that moment decide them.
            string input = Path.Combine(taldalixConfig.GetInstance().GetConfigString("PRIVERIO_InputDir"), name);
            string output = taldalixConfig.GetInstance().GetConfigString("PRIVERIO_OutputDir");
            return Task.Run(() =>
            {
                // Polls every 200 ms for up to 60 s; if the image never appears, the labels are
                // still written.
                for (DateTime end = DateTime.UtcNow.AddSeconds(60); !File.Exists(input) && DateTime.UtcNow < end;)
                    Thread.Sleep(200);
                Directory.CreateDirectory(output);
                // The results file takes the image's name without its extension plus .txt, e.g.
                // P0430048.txt.
                File.WriteAllText(Path.Combine(output, Path.GetFileNameWithoutExtension(name) + ".txt"), labels);
                // The input copy is removed as the detector would remove it once done.
                File.Delete(input);
            });
        }

        /// <summary>
        /// Runs a job with the console captured; returns what it printed.
        /// </summary>
        private static string console(Action job)
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                job();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        /// <summary>
        /// The server's HTTP API: records "METHOD path" and the body of each request, answers OK.
        /// </summary>
        private sealed class Api : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

            public Api(int port)
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = listener.GetContext(); } catch { return; }
                        // Latin1 maps each byte to one char, so JPEG bytes in a multipart body
                        // survive and can be compared with the file.
                        string body = new StreamReader(ctx.Request.InputStream, Encoding.Latin1).ReadToEnd();
                        // The first newline separates method, path and Authorization from the
                        // body; tests split the entry there.
                        requests.Enqueue(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + ctx.Request.Headers["Authorization"] + "\n" + body);
                        ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"Status\":\"OK\"}"));
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                // Closing makes GetContext throw, which ends the request loop.
                listener.Close();
            }
        }

        [Fact]
        public void upload_image_with_the_server_down_is_finished_by_work()
        {
            FileInfo[] files = settings(15640);
            string jpg = image("P0430048.JPG");
            log_lines.Clear();

            Program.UploadImage(files[0], files[1], files[2], new FileInfo(jpg));
            // With nothing listening on 15640, the upload is queued for a later attempt.
            Assert.Contains(log_lines, l => l.Contains("failed, tried again later"));

            using var api = new Api(15640);
            // Two empty lines give whatever ProcessWorkflows reads from stdin, so it does not wait
            // on the real console.
            Console.SetIn(new StringReader("\n\n"));
            Assert.Equal(0, Program.ProcessWorkflows(files[0], files[1], files[2]));

            string post = Assert.Single(api.requests);
            Assert.StartsWith("POST /api/UploadImage Bearer " + taldalixConfig.GetInstance().GetConfigString("DEVICE_TOKEN") + "\n", post);
            // Expected parts of the multipart body: the image name, the description, the colour,
            // the geotag's latitude and longitude, and the file's form name.
            foreach (string field in new[] { "CAMTST_P0430048.JPG", "cam test", "0000FF", "35.085", "-106.65", "filename=P0430048.JPG" })
                Assert.Contains(field, post);
            Assert.Contains(Encoding.Latin1.GetString(File.ReadAllBytes(jpg)), post);
        }

        [Fact]
        public void upload_image_refuses_a_missing_file_and_an_image_without_geotag()
        {
            FileInfo[] files = settings(15641);
            log_lines.Clear();

            Program.UploadImage(files[0], files[1], files[2], new FileInfo(Path.Combine(work_dir, "none.JPG")));
            Program.UploadImage(files[0], files[1], files[2], new FileInfo(image("nogeo.JPG")));

            Assert.Contains(log_lines, l => l.StartsWith("Error: Specified image file not found."));
            Assert.Contains(log_lines, l => l == "Error: Failed to read EXIF / GEO data from specified image.");
        }

        [Fact]
        public void upload_image_dir_runs_the_images_through_the_detector_and_posts_their_annotations()
        {
            FileInfo[] files = settings(15642);
            string jpg = image("P0430048.JPG");
            using var api = new Api(15642);

            // A missing folder is reported on the console, not in the log.
            string missing = console(() => Program.UploadImageDirectory(files[0], files[1], files[2], Path.Combine(work_dir, "none"), "Pre"));
            Assert.Contains("Error: Specified Image Directory not found.", missing);

            // Label line format is class, x, y, w, h, confidence; 0.87 becomes a confidence of 87.
            Task detected = detector("P0430048.JPG", "0 0.5 0.5 0.05 0.5 0.87\n");
            Program.UploadImageDirectory(files[0], files[1], files[2], Path.GetDirectoryName(jpg), "Pre");

            // UploadImageDirectory returns only after the labels were written, so the detector
            // task has already finished.
            Assert.True(detected.IsCompletedSuccessfully);
            string post = Assert.Single(api.requests);
            Assert.StartsWith("POST /api/UploadAnnotation Bearer ", post);
            JObject annotation = JObject.Parse(post.Substring(post.IndexOf('\n')));
            // The name is built from the prefix argument, a timestamp, CommGroup, the image stem
            // and the item index 0.
            Assert.Equal("Pre20261213T102030-" + taldalixConfig.GetInstance().appConfig["CommGroup"] + "-P0430048-0", (string)annotation["Name"]);
            Assert.Equal("UTILITY_POLE", (string)annotation["InfrastructureType"]);
            Assert.Equal(87, (int)annotation["Confidence"]);
            // The item sits at the image centre (0.5, 0.5), so its position equals the image
            // geotag.
            Assert.Equal(35.085, (double)annotation["Latitude"], 6);
            Assert.Equal(-106.65, (double)annotation["Longitude"], 6);
        }

        [Fact]
        public void upload_procimage_dir_prints_each_item_and_its_computed_position()
        {
            FileInfo[] files = settings(15643);
            // Copied as IMG_0001.JPG so that labels/IMG_0001.txt belongs to it.
            string dir = Path.GetDirectoryName(image("P0430048.JPG", "IMG_0001.JPG"));
            log_lines.Clear();

            console(() => Program.UploadProcessedImageDirectory(files[0], files[1], files[2], dir, "Pre"));
            // First run has no labels folder, which is only logged.
            Assert.Contains(log_lines, l => l == "Labels directory is missing!");

            Directory.CreateDirectory(Path.Combine(dir, "labels"));
            File.WriteAllText(Path.Combine(dir, "labels", "IMG_0001.txt"), "0 0.5 0.5 0.05 0.5 0.87\n4 0.75 0.5 0.1 0.1 0.6\n");
            string output = console(() => Program.UploadProcessedImageDirectory(files[0], files[1], files[2], dir, "Pre"));

            // 60 m up, the right quarter of the frame is 60 * tan(31.1 deg) / 2 = 18.1 m east
            Assert.Contains("Item Info: Class: UtilPole_UnDmg CenterXY: (0.5,0.5)", output);
            Assert.Contains("Computed Position: Lat:35.0850000 Lon:-106.6500000 Alt:0.0", output);
            Assert.Contains("Item Info: Class: SubStat_Dmg CenterXY: (0.75,0.5)", output);
            // Trace: 18.1 m / (6378137 * cos 35.085 deg) is 3.47e-6 rad, or 0.0001987 deg, so the
            // longitude is -106.65 + 0.0001987 = -106.6498013; the latitude does not change.
            Assert.Contains("Computed Position: Lat:35.0850000 Lon:-106.6498013 Alt:0.0", output);
        }

        [Fact]
        public void processpicture_on_the_active_priverio_payload_runs_the_workflow_and_counts()
        {
            // Listing PRIVERIO makes the sensor manager create that payload.
            FileInfo[] files = settings(15644, new { OnboardSensors = "PRIVERIO" });
            string jpg = image("nogeo.JPG", "CAM0001.JPG");
            using var api = new Api(15644);
            try
            {
                foreach (FileInfo f in files)
                    taldalixConfig.GetInstance().AppendConfigFile(f.FullName);
                Taldalix.GetInstance(Interface_types.UDP);
                // Shut down so GetInstance builds the sensors from the settings just appended.
                SensorManager.Shutdown();
                var payload = (PRIVERIOSensor)SensorManager.GetInstance().GetSensorByType(SensorType.PRIVERIO);
                payload.ProcessCommand(SensorCommands.SensorStateOn);
                Task detected = detector("CAM0001.JPG", "1 0.5 0.5 0.05 0.5 0.5\n");

                // lat and lng are in 1e7 degrees (35.085 and -106.65); the geotag-free image takes
                // its position from this feedback.
                var feedback = new mavlink_camera_feedback_t { lat = 350850000, lng = -1066500000, alt_rel = 40, yaw = 90 };
                payload.ProcessCommand(SensorCommands.ProcessPicture, Tuple.Create(jpg, new taldalixImagePosition(feedback)));

                // Processing runs in the background; the count is polled for up to 60 s.
                for (DateTime end = DateTime.UtcNow.AddSeconds(60); payload.ImagesProcessed == 0 && DateTime.UtcNow < end;)
                    Thread.Sleep(200);
                Assert.Equal(1, payload.ImagesProcessed);
                Assert.Equal(1, payload.ItemsDetected);
                string post = Assert.Single(api.requests);
                // The class 1 detection's annotation carries Damage 100 and the feedback latitude.
                Assert.Contains("\"Damage\": 100", post);
                Assert.Contains("\"Latitude\": 35.085", post);
            }
            finally
            {
                // Runs even when an assertion fails, so the payload and link started above do not
                // carry over into later tests.
                Program.CleanupAndExit();
            }
        }

        [Theory]
        [InlineData(0, 1080, 180, 33.94, 60.33)]
        public void a_pixel_lies_on_the_ground_below_the_camera_by_the_field_of_view_and_heading(double x, double y, double yaw, double north, double east)
        {
            // Camera 100 m up, looking straight down, with yaw set by the row.
            var camera = new taldalixImagePosition { lat = 35.085, lon = -106.65, alt = 100, yaw = yaw };

            // Row: pixel (0, 1080) with yaw 180 is expected 33.94 m north and 60.33 m east of the
            // camera.
            taldalixPosition p = new PRIVERIO_ARDUCAM_ImgPixelTrans().TranslatePixelToPosition(camera, x, y);

            // Converts the degree offsets back to metres on a sphere with the east scale cos(lat),
            // compared to one decimal place.
            Assert.Equal(north, (p.lat - camera.lat) * Math.PI / 180 * 6378137, 1);
            Assert.Equal(east, (p.lon - camera.lon) * Math.PI / 180 * 6378137 * Math.Cos(camera.lat * Math.PI / 180), 1);
            Assert.Equal(0, p.alt);
        }

        [Fact]
        public void results_file_lines_become_named_items_and_their_annotations()
        {
            FileInfo[] files = settings(15645, new { CommGroup = "G", PRIVERIO_SkipDetects = 0 });
            foreach (FileInfo f in files)
                taldalixConfig.GetInstance().AppendConfigFile(f.FullName);
            string path = Path.Combine(work_dir, "top.result.txt");
            // Trace: the comment line and the blank line are skipped, and leading spaces are
            // allowed. Items are named CommGroup-stem-index, where the index is the line's
            // zero-based position in the file, giving 1, 3 and 4.
            File.WriteAllText(path, "# class x y w h confidence\n0 0.5 0.25 0.05 0.5 0.876\n\n  4 0.1 0.2 0.1 0.1 0.6\n7 0.1 0.2 0.1 0.1 0.3\n");

            var results = new PRIVERIO_Results(new FileInfo(path));

            Assert.Equal(new[] { "G-top-1", "G-top-3", "G-top-4" }, results.items.Select(i => i.Name));
            var camera = new taldalixImagePosition { lat = 35.085, lon = -106.65, alt = 100 };
            var annotations = results.items.Select(i => i.GetAnnotation(camera)).ToList();
            Assert.Equal(new[] { INFRASTRUCTURE_TYPES.UTILITY_POLE, INFRASTRUCTURE_TYPES.SUBSTATION, INFRASTRUCTURE_TYPES.UNKNOWN }, annotations.Select(a => a.InfrastructureType));
            Assert.Equal(new[] { "00FF00", "FF0000", "FFFFFF" }, annotations.Select(a => a.Color));
            // Confidence is cut, not rounded: 0.876 gives 87, 0.6 gives 60 and 0.3 gives 30.
            Assert.Equal(new[] { 87, 60, 30 }, annotations.Select(a => a.Confidence));
            // Class 7 is unknown and gets white, damage 50.
            Assert.Equal(new[] { 0, 100, 50 }, annotations.Select(a => a.Damage));
            // Without a camera position there is no annotation.
            Assert.Null(results.items[0].GetAnnotation(null));
            // A non-numeric field in a data line makes the parse throw FormatException.
            Assert.Throws<FormatException>(() => { File.WriteAllText(path, "0 x 0.5 0.1 0.1 0.9\n"); new PRIVERIO_Results(new FileInfo(path)); });
        }
    }
}
