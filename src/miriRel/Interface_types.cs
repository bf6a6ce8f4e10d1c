namespace miriRel
{
    /// <summary>
    /// How the FMU is connected: a UDP port or a serial device (UART).
    /// </summary>
    public enum Interface_types
    {
        UDP,
        UART
    }
}
