// Stand-in for the outside library NationalInstruments.Config.Constants: only the tags that the plug-in names.
namespace NationalInstruments.Config.Constants
{
	/// <summary>
	/// Names one property of an item. The tags of an indexed property follow its index 0 tag, so
	/// ids stand 0x1000 apart and an index stays in its tag's block.
	/// </summary>
	public enum AttributeTag
	{
		/// <summary>The URI of the item that holds the property.</summary>
		ItemURI = 0x1000,

		/// <summary>The driver's name of the item, index 0.</summary>
		DriverItemName0 = 0x2000,

		/// <summary>The user's alias of the item, index 0.</summary>
		DriverUserAlias0 = 0x3000,
	}
}
