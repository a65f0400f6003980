using System;
using System.Linq;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Editing
{
	/// <summary>
	/// Represents an editing command that can be applied to one or several items in the model.
	/// Conceptually, these are similar to <see cref="AbstractTransaction"/>.
	/// </summary>
	public class TableTreeViewEditingCommand<TKey>
	{
		/// <summary>
		/// Gets the key of the node that is of importance in the context of this command
		/// </summary>
		public TKey ReferenceNodeKey { get; private set; }

		/// <summary>
		/// Gets the keys of the nodes that are affected by this command
		/// </summary>
		public TKey[] NodeKeys { get; private set; }

		/// <summary>
		/// Gets the id of this command
		/// </summary>
		public string CommandId { get; private set; }

		/// <summary>
		/// Parameter names match case-insensitively, so "Mode" and "mode" name the same entry.
		/// </summary>
		private Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Initializes a new instance of the <see cref="TableTreeViewEditingCommand{TKey}"/> class.
		/// </summary>
		public TableTreeViewEditingCommand(string commandId, TKey referenceNodeKey, IEnumerable<TKey> nodeKeys)
		{
			this.ReferenceNodeKey = referenceNodeKey;
			this.NodeKeys         = nodeKeys != null ? nodeKeys.ToArray() : null;
			this.CommandId        = commandId;
		}

		/// <summary>
		/// Sets the value of a parameter
		/// </summary>
		public void SetParameter(string name, object value)
		{
			// Recreates the dictionary with the first entry if it is ever null; setting an
			// existing name overwrites it.
			if (this.parameters == null)
				this.parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase) { { name, value } };
			else
				this.parameters[name] = value;
		}

		/// <summary>
		/// Returns false with default(TValue) when the name is absent or the stored value is not a
		/// TValue, including a stored null.
		/// </summary>
		public bool GetParameter<TValue>(string name, out TValue value)
		{
			object valueObj = null;

			if (this.parameters.TryGetValue(name, out valueObj) && valueObj is TValue)
			{
				value = (TValue)valueObj;
				return true;
			}

			value = default(TValue);
			return false;
		}

		/// <summary>
		/// Falls back to defaultValue on a missing name or a type mismatch, never throwing on the
		/// cast.
		/// </summary>
		public TValue GetParameter<TValue>(string name, TValue defaultValue)
		{
			object valueObj = null;

			if (this.parameters.TryGetValue(name, out valueObj) && valueObj is TValue)
			{
				return (TValue)valueObj;
			}

			return defaultValue;
		}
	}
}
