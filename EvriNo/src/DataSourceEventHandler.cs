/*
 * Signature for handlers of data source events that carry DataSourceEventArgs.
 */
namespace EvriNo
{
	public delegate void DataSourceEventHandler(object sender, DataSourceEventArgs e);
}
