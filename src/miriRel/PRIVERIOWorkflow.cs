using System;
using System.IO;
using System.Threading;
using NLog;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace miriRel
{
	/// <summary>
	/// Workflow data of "PRIVERIOWorkflow_Id": an image for the ML detector and where it was
	/// taken (null: the image's own geotag).
	/// </summary>
	public class PRIVERIOImage
	{
		public string ImageFile { get; set; }
		public taldalixImagePosition Position { get; set; }
		public bool Upload { get; set; }
		public string AnnotationPrefix { get; set; }
		public bool Exit { get; set; }
	}

	/// <summary>
	/// Hands an image to the ML detector through its input folder (PRIVERIO_InputDir), waits for
	/// the detector's labels file (PRIVERIO_OutputDir/name.txt), uploads the annotations of the
	/// detected items and, when Upload is set, the image itself. A failed upload is retried by
	/// the workflow host, also in a later run.
	/// </summary>
	public class PRIVERIOWorkflow : IWorkflow<PRIVERIOImage>
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		public string Id => "PRIVERIOWorkflow_Id";
		public int Version => 1;

		static string InputDir => taldalixConfig.GetInstance().GetConfigString("PRIVERIO_InputDir", "priverio/input");
		static string OutputDir => taldalixConfig.GetInstance().GetConfigString("PRIVERIO_OutputDir", "priverio/output");

		static string LabelsFile(PRIVERIOImage img)
		{
			return Path.Combine(OutputDir, Path.GetFileNameWithoutExtension(img.ImageFile) + ".txt");
		}

		public void Build(IWorkflowBuilder<PRIVERIOImage> builder)
		{
			// One step, so that labels gone before their upload (the folders emptied) mean detecting again.
			builder.StartWith(context =>
			{
				var img = (PRIVERIOImage)context.Workflow.Data;
				if (img.Exit)
					return ExecutionResult.Next();
				if (File.Exists(LabelsFile(img)))
				{
					UploadResults(img);
					return ExecutionResult.Next();
				}
				string input = Path.Combine(InputDir, Path.GetFileName(img.ImageFile));
				if (!File.Exists(input))
				{
					Directory.CreateDirectory(InputDir);
					File.Copy(img.ImageFile, input, true);
					log.Info("Image {0} handed to the detector", img.ImageFile);
				}
				return ExecutionResult.Sleep(TimeSpan.FromSeconds(2), null);
			});
		}

		static void UploadResults(PRIVERIOImage img)
		{
			PRIVERIO_Results results = new PRIVERIO_Results(new FileInfo(LabelsFile(img)));
			taldalixImagePosition position = img.Position;
			if (position == null && !new ReadImageExif().ReadGeoTag(img.ImageFile, out position))
				log.Error("No position for {0}, its annotations can not be placed", img.ImageFile);

			// names become prefix + capture time + the detection's own name
			if (img.AnnotationPrefix != null && position != null)
				foreach (var item in results.items)
					item.Name = img.AnnotationPrefix + position.time.ToString("yyyyMMdd'T'HHmmss") + "-" + item.Name;

			log.Info("Detector found {0} items in {1}", results.items.Count, img.ImageFile);
			results.UploadResults(position);
			if (img.Upload)
				ImgUploadWorkflow.UploadImage(new ImgUploadObject
				{
					Name = Path.GetFileName(img.ImageFile),
					ImageFile = img.ImageFile,
					Position = position,
					UsePosition = position != null,
					Upload = true
				});

			var sensor = SensorManager.GetInstance().GetSensorByType(SensorType.PRIVERIO) as PRIVERIOSensor;
			if (sensor != null)
			{
				Interlocked.Increment(ref sensor.ImagesProcessed);
				Interlocked.Add(ref sensor.ItemsDetected, results.items.Count);
			}
			File.Delete(LabelsFile(img));
		}

		/// <summary>
		/// Empties the detector's input and output folders.
		/// </summary>
		public static void CleanupDockerDirectories()
		{
			foreach (var dir in new[] { InputDir, OutputDir })
			{
				if (!Directory.Exists(dir))
					continue;
				foreach (var file in Directory.GetFiles(dir))
					File.Delete(file);
				log.Info("Emptied detector folder {0}", dir);
			}
		}
	}
}
