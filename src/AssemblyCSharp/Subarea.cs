/*
 * Serializable record holding two string properties, Id and Name.
 */
using System;


namespace AssemblyCSharp
{
    [Serializable]
    public class SubArea
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public SubArea()
        {
            
        }
    }
}
