// Compile-only placeholders for the image/workflow types (GAPS.md §2.2, §2.5).
// The images helper deletes this file when the real types land.
using System;
using System.Drawing;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using WorkflowCore.Interface;

namespace miriRel
{
    public class WorkflowManager
    {
        public IWorkflowHost host { get; set; }
        public static WorkflowManager GetInstance() => throw new NotImplementedException();
        public static void Shutdown() => throw new NotImplementedException();
    }

    public static class PRIVERIOWorkflow
    {
        public static void CleanupDockerDirectories() => throw new NotImplementedException();
    }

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

    public class PRIVERIOImage
    {
        public string ImageFile { get; set; }
        public taldalixImagePosition Position { get; set; }
        public bool Upload { get; set; }
        public string AnnotationPrefix { get; set; }
        public bool Exit { get; set; }
    }

    public class ReadImageExif
    {
        public bool ReadGeoTag(string fileName, out taldalixImagePosition position) => throw new NotImplementedException();
    }

    public class taldalixPosition
    {
        public double lat { get; set; }
        public double lon { get; set; }
        public double alt { get; set; }
        public double GroundASL { get; set; }
        public taldalixPosition(mavlink_home_position_t home) => throw new NotImplementedException();
    }

    public class taldalixImagePosition
    {
        public taldalixImagePosition(mavlink_camera_feedback_t feedback) => throw new NotImplementedException();
    }

    public class PRIVERIO_ARDUCAM_ImgPixelTrans
    {
        public taldalixPosition TranslatePixelToPosition(taldalixImagePosition acqPosition, double targetX, double targetY) => throw new NotImplementedException();
    }

    public class taldalixInfrastructureAnnotation
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public int Confidence { get; set; }
        public int Damage { get; set; }
        public INFRASTRUCTURE_TYPES InfrastructureType { get; set; }
        public taldalixPosition Position { get; set; }
        public taldalixInfrastructureAnnotation(taldalixPosition position) => throw new NotImplementedException();
        public void UploadAnnotation() => throw new NotImplementedException();
    }

    public static class taldalixAnnotationManager
    {
        public static void Shutdown() => throw new NotImplementedException();
    }

    public static class TelemetryDb
    {
        public static void Shutdown() => throw new NotImplementedException();
    }
}
