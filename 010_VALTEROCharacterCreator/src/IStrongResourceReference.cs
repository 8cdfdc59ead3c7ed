namespace VALTERO.CharacterCreator
{
	/// <summary>
	/// A resolved resource, whatever its content type. Holding one keeps its content loaded, which is
	/// why a built character keeps the references it used (BuiltCharacter.ReferencedResources).
	/// </summary>
	public interface IStrongResourceReference
	{
	}
}
