/*
 * Verbosity levels numbered in rising order from None (0) to Details (4), so a higher value means
 * more output.
 */
namespace MisaZo.Enums;

public enum LoggingVerbosity
{
    None = 0,
    Errors,
    Warnings,
    Information,
    Details
}
