namespace MaskShot
{
    /// <summary>
    /// The settings saved by the Option dialog. The property names are the JSON keys of
    /// DAT/option.json.
    /// </summary>
    public class OptionSettings
    {
        public bool IncludeMouseCursor { get; set; }
        public bool SelectMaskOnCapture { get; set; }
        public bool CopyToClipboard { get; set; }
        public bool ShiftSDEnabled { get; set; }
        public bool OpenCaptureFolder { get; set; }
    }
}
