/*
 * Shared constants: angle conversion factors, the degree sign, data file extensions and text
 * markers for paragraphs and line breaks.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
    public static class AppConstants
    {
        /// <summary>
        /// Example: 90 * DegreesToRadians is Math.PI / 2.
        /// </summary>
        public const double DegreesToRadians = Math.PI / 180;
        public const double RadiansToDegrees = 180 / Math.PI;

        public const char kDegreeSymbol =  '\u00B0';  
        
        public const string BinaryFileExtension = ".bytes";
        public const string XmlFileExtension = ".xml";
        public const string TsvFileExtension = ".tsv";
        
        public const string NewParagraph = "##FM_PARA##";
        public const string WindowsNewLine = "\r\n";
    }
}
