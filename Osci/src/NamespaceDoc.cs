namespace Osci
{
	/// <summary>
	/// NamespaceDoc
	/// </summary>
	class NamespaceDoc
	{
	}
}
