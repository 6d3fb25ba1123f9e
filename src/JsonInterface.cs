using System.Collections;
using System.Linq;

// -----------------------------------------------------------------------------------
// This JsonInterface class is for simple conversion from an object to a json string
// and back. For more complex conversions you need to provide appropriate constructors.
// -----------------------------------------------------------------------------------
public abstract class JsonInterface
{
	/// <summary>
	/// Subclasses write their fields into the given table, which is then serialised by
	/// ToJsonString.
	/// </summary>
	public abstract void ToJsonObject (Hashtable hashTable);
	public abstract void FromJson (Hashtable hashTable);

	// recommended way of conversion:
	// json constructor
	public JsonInterface() {}
	/// <summary>
	/// A null table leaves the object with its default values.
	/// </summary>
	public JsonInterface(Hashtable hashTable)
	{
		if (hashTable != null)
		{
			FromJson (hashTable);
		}
	}
	
	// from/to json string
	public virtual string ToJsonString()
	{
		Hashtable o = new Hashtable();
		ToJsonObject(o);
		return MiniJsonExtensions.toJson(o);
	}
	
	public virtual void FromJson(string json)
	{
		Hashtable o = MiniJsonExtensions.hashtableFromJson(json);
		FromJson(o);
	}
}
