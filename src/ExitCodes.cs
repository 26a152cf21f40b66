/*
 * Enumerations for command-line argument positions and for the process exit codes that Program
 * passes to Environment.Exit.
 */
namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    public enum CommandLineParameters
    {
        ExportPath = 0,
        MenuItems = 1
    }

    public enum ExitCodes
    {
        Success = 0,
        UnableToConnectFlag = 1,
        QueryExecuteErrorFlag = 2,
        WriteFileErrorFlag = 3,
        UnableToCreateOutputFolder = 4,
        MoreHelpNeeded = 3822,
        UnknownError = 4095
    }

}
