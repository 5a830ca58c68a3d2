/*
 * Builds a serializable product record from a Parse object. It copies the object id and, when
 * present, the description, the Area's object id and an edition wrapped in FPEdition; missing
 * fields leave the property null.
 */
using UnityEngine;
using Parse;

namespace AssemblyCSharp
{
	[System.Serializable]
	public class FPProduct
	{
		public FPProduct()
		{
		}

		public FPProduct(ParseObject parseProduct)
		{
			Id = parseProduct.ObjectId;

			string productDescription;
			if (parseProduct.TryGetValue<string>("Description", out productDescription))
			{
				Description = productDescription;
			}

			ParseObject area;
			if (parseProduct.TryGetValue<ParseObject>("Area", out area))
			{
				AreaId = area.ObjectId;
			}

			ParseObject edition;
			// EditionNew wins when both fields are set; if neither is present, Edition stays null.
			if (parseProduct.TryGetValue<ParseObject>("EditionNew", out edition))
			{
				// Use EditionNew
				Edition = new FPEdition(edition);
			}
			else if (parseProduct.TryGetValue<ParseObject>("Edition", out edition))
			{
				Edition = new FPEdition(edition);
			}
		}

		public string Id { get; set; }

		public string Description { get; set; }

		public string AreaId { get; set; }

		public FPEdition Edition { get; set; }
	}
}
