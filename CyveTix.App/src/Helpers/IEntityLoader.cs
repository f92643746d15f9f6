using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveTix.App.Helpers
{
	/// <summary>
	/// Looks up the card type for an entity; the identifier overloads pick a specific card variant.
	/// </summary>
	public interface IEntityLoader<TKey>
	{
		Task<Type> LoadEntityCard(TKey entityId);

		Task<Type> LoadEntityCard(TKey entityId, string identifier);

		/// <summary>
		/// Returns the card type together with the key created for the new entity.
		/// </summary>
		Task<Tuple<Type, TKey>> LoadNewEntityCard(List<object> prefillData);

		Task<Tuple<Type, TKey>> LoadNewEntityCard(List<object> prefillData, string identifier);
	}
}
