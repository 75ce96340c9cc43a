/*
 * Delegate for handlers taking one ComState.CommandState command.
 */
namespace DSS_Panel
{
    public delegate void CommandSendingHandler(ComState.CommandState dss_cmd);
}
