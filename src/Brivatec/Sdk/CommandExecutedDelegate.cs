/*
 * Callback signature that receives an executed ModelCommand.
 */
namespace Brivatec.Sdk
{
    public delegate void CommandExecutedDelegate(ModelCommand command);
}
