/*
 * Callback type given a RecordSetDescriptor; it returns void, so any result has to show up as
 * changes it makes.
 */
namespace QUASADEX.Commands.Database.Parameters
{
public delegate void RecordSetDescriptorDecorator(RecordSetDescriptor descriptor);

}
