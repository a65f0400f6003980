/*
 * Holds a category id and the translation entity id used to look up its displayed name.
 */
namespace UpdateManagerView_Forms
{
	public class Category
	{
		public string Id { get; private set; }
		public string NameTranslationEntityId { get; private set; }
		public Category(string id, string nameTranslationEntityId)
		{
			Id = id;
			NameTranslationEntityId = nameTranslationEntityId;
		}
	}
}
