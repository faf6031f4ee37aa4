/*
 * Lists three kinds of data directory: documents, library and cache.
 */
namespace Match
{
	public enum DataDirectoryType
	{
		Documents,
		Library,
		Cache
	}
}
