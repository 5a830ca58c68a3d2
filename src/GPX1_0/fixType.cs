using System;
using System.Xml;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using UnityEngine;

namespace GPX1_0
{
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/0")]
    public enum fixType
    {

        none,

        [System.Xml.Serialization.XmlEnumAttribute("2d")]
        Item2d,

        [System.Xml.Serialization.XmlEnumAttribute("3d")]
        Item3d,

        dgps,

        pps,
    }
}
