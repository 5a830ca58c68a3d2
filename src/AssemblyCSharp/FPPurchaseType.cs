using UnityEngine;
using Parse;

namespace AssemblyCSharp
{
	[System.Serializable]
	public class FPPurchaseType
	{
		public FPPurchaseType() {}

		public string Id { get; set; }

		public FPEdition startEdition { get; set; }
		public FPEdition endEdition { get; set; }

        /// <summary>
        /// Only a Piste start with a Freeride end is reported as "Upgrade". Every other pair
        /// reports the end edition's enum name, so analytics values follow EditionType names.
        /// </summary>
        public string GetPurchaseType()
        {
            if (endEdition.edition == FPEdition.EditionType.Freeride && 
                startEdition.edition == FPEdition.EditionType.Piste)
            {
                // This is an upgrade. Don't want to upset mixpanel, so return the legacy value.
                return "Upgrade";
            }
            else
            {
                return endEdition.edition.ToString();
            }
        }
    }
}
