/*
 * Converts lengths between registered units by passing each value through a base unit: every unit
 * registers one function from the base and one to it, and Meters, whose two functions return the
 * value unchanged, is that base. Units are kept in a static dictionary under sequential ids handed
 * out by RegisterUnit.
 */
namespace ZALRIVO.Common.Data.Conversion
{
	public static class Length
	{
		#region Entry

		private class Entry
		{
			#region Public Properties

			public string Name { get; private set; }
			public string Symbol { get; private set; }

			#endregion

			#region Public Properties

			public System.Func<double, double> ConvertFromBaseUnit { get; private set; }
			public System.Func<double, double> ConvertToBaseUnit { get; private set; }

			#endregion

			#region Constructors

			public Entry(string name, string symbol, System.Func<double, double> convertFromBaseUnit, System.Func<double, double> convertToBaseUnit)
			{
				Name = name;
				Symbol = symbol;
				ConvertFromBaseUnit = convertFromBaseUnit;
				ConvertToBaseUnit = convertToBaseUnit;
			}

			#endregion
		}

		#endregion

		#region Static Fields

		/// <summary>
		/// Static initializers run in textual order, so these two fields must stay above the unit
		/// fields, whose RegisterUnit calls need the dictionary to exist.
		/// </summary>
		private static uint nextUnitId = 1u;
		static readonly System.Collections.Generic.Dictionary<uint, Entry> entries = new System.Collections.Generic.Dictionary<uint, Entry>();

		#endregion

		#region Public Constants

		/// <summary>
		/// Registered in this order, these take ids 1 to 4; units registered later start at 5, and
		/// id 0 is never registered.
		/// </summary>
		public static readonly uint Millimeters = RegisterUnit("Millimeters", "mm", value => value * 1000.0, value => value / 1000.0);
		public static readonly uint Centimeters = RegisterUnit("Centimeters", "cm", value => value * 100.0, value => value / 100.0);
		public static readonly uint Decimeters = RegisterUnit("Decimeters", "dm", value => value * 10.0, value => value / 10.0);
		public static readonly uint Meters = RegisterUnit("Meters", "m", value => value, value => value);

		#endregion

		#region Public Methods

		public static uint RegisterUnit(string name, string symbol, System.Func<double, double> convertFromBaseUnit, System.Func<double, double> convertToBaseUnit)
		{
			uint id = nextUnitId++;
			entries.Add(id, new Entry(name, symbol, convertFromBaseUnit, convertToBaseUnit));
			return id;
		}

		/// <summary>
		/// For 250 centimeters to millimeters: 250 / 100 = 2.5 meters, then 2.5 * 1000 = 2500. An
		/// unknown id throws ArgumentException, with the source id checked first.
		/// </summary>
		public static double Convert(uint sourceUnitId, uint destinationUnitId, double value)
		{
			Entry sourceEntry;
			if (entries.TryGetValue(sourceUnitId, out sourceEntry))
			{
				Entry destinationEntry;
				if (entries.TryGetValue(destinationUnitId, out destinationEntry))
					return destinationEntry.ConvertFromBaseUnit(sourceEntry.ConvertToBaseUnit(value));
				else
					throw new System.ArgumentException("Invalid destination unit id");
			}
			else
				throw new System.ArgumentException("Invalid source unit id");
		}

		public static bool TryConvert(uint sourceUnitId, uint destinationUnitId, double value, out double convertedValue)
		{
			Entry sourceEntry;
			Entry destinationEntry;

			if (entries.TryGetValue(sourceUnitId, out sourceEntry)
				&& entries.TryGetValue(destinationUnitId, out destinationEntry))
			{
				convertedValue = destinationEntry.ConvertFromBaseUnit(sourceEntry.ConvertToBaseUnit(value));
				return true;
			}
			else
			{
				// Unknown ids give false with convertedValue 0 instead of throwing.
				convertedValue = default(double);
				return false;
			}
		}

		#endregion
	}
}
