namespace Match.Testing.Flow
{
	/// <summary>
	/// Source of the rows shown by TreeInspector; NavigateInto returns null when the item cannot be
	/// entered, in which case the inspector stays on the current model.
	/// Navigation returns a new model for the child or search result, while NavigateUp changes this
	/// one in place.
	/// </summary>
	public interface ITreeInspectorModel
	{
		void Data(int index, out TreeInspector.ItemData data);
		void OnMakeCurrent(int index);
		string Path { get; }
		int GetItemCount();
		void NavigateUp();
		ITreeInspectorModel NavigateInto(int index);
		ITreeInspectorModel Search(string text);
	}
}
