using System;

namespace AssemblyCSharp
{
	/// <summary>
	/// Country and area name of a map area; equal pairs are equal keys.
	/// </summary>
	[Serializable]
	public class CountryArea : IEquatable<CountryArea>
	{
		public string Country;

		public string Area;

		public CountryArea()
		{
		}

		public CountryArea(string country, string area)
		{
			Country = country;
			Area = area;
		}

		public bool Equals(CountryArea other)
		{
			return other != null && string.Equals(Country, other.Country) && string.Equals(Area, other.Area);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CountryArea);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Country, Area);
		}

		/// <summary>
		/// "country/area", e.g. "France/Tignes".
		/// </summary>
		public override string ToString()
		{
			return Country + "/" + Area;
		}
	}
}
