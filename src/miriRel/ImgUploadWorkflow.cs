/*
 * Runs an image upload as a one-step WorkflowCore workflow. Build registers a step that casts the
 * workflow data to ImgUploadObject and calls UploadImage. UploadImage builds a multipart form from
 * the object's fields and the image file and posts it through taldalixAnnotationManager.
 * Exceptions from reading the file or posting leave the step and reach the workflow host.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;
using NLog;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace miriRel
{
    /// <summary>
    /// Workflow data of "ImgUploadWorkflow_Id": an image and how the server shows it.
    /// </summary>
    public class ImgUploadObject
    {
        public string Name { get; set; }
        public string Mission { get; set; }
        public string Notes { get; set; }
        public Color AnnotationColor { get; set; }
        public string ImageFile { get; set; }
        public taldalixImagePosition Position { get; set; }
        public bool GlobalVisibility { get; set; }
        public bool UsePosition { get; set; }
        public bool Upload { get; set; }
        public bool Exit { get; set; }
    }

    /// <summary>
    /// Uploads one image to the server. A failed upload is retried by the workflow host (every
    /// minute, also in a later run) until it goes through.
    /// </summary>
    public class ImgUploadWorkflow : IWorkflow<ImgUploadObject>
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public string Id => "ImgUploadWorkflow_Id";
        public int Version => 1;

        public void Build(IWorkflowBuilder<ImgUploadObject> builder)
        {
            builder.StartWith(context =>
            {
                UploadImage((ImgUploadObject)context.Workflow.Data);
                return ExecutionResult.Next();
            });
        }

        // Nothing is sent when the data says Exit or not Upload.
        internal static void UploadImage(ImgUploadObject img)
        {
            if (img.Exit || !img.Upload)
            {
                log.Info("Not uploading {0}", img.Name);
                return;
            }

            using (var form = new MultipartFormDataContent())
            {
                // Null values add no form field; anything else is formatted with the invariant
                // culture, so 47.5 is sent as "47.5" under any locale and a bool as "True" or
                // "False".
                void field(string name, object value)
                {
                    if (value != null)
                        form.Add(new StringContent(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)), name);
                }
                field("Name", img.Name);
                field("Mission", img.Mission);
                field("Notes", img.Notes);
                // The colour goes as six hex digits RRGGBB with alpha dropped; R 255, G 128, B 0
                // gives "FF8000". An empty Color adds no field.
                field("Color", img.AnnotationColor.IsEmpty ? null : string.Format("{0:X2}{1:X2}{2:X2}", img.AnnotationColor.R, img.AnnotationColor.G, img.AnnotationColor.B));
                field("GlobalVisibility", img.GlobalVisibility);
                // Position fields are added only when UsePosition is set and a position is
                // present.
                if (img.UsePosition && img.Position != null)
                {
                    field("Latitude", img.Position.lat);
                    field("Longitude", img.Position.lon);
                    field("Altitude", img.Position.alt);
                }
                // The whole file is read into memory; a missing file throws here, before anything
                // is posted.
                form.Add(new ByteArrayContent(File.ReadAllBytes(img.ImageFile)), "Image", Path.GetFileName(img.ImageFile));

                log.Info("Uploading image {0} as {1}", img.ImageFile, img.Name);
                taldalixAnnotationManager.Post("/api/UploadImage", form);
            }
            // Logged once Post has returned without throwing.
            log.Info("Uploaded image {0}", img.Name);
        }
    }
}
