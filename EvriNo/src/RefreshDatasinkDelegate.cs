namespace EvriNo
{
	/// <summary>
	/// Callback signature that takes the integer ID of a data item.
	/// </summary>
	public delegate void RefreshDatasinkDelegate(int dataID);
}
