/*
 * Describes EEP definitions as serializable data. A container holds a list of definitions, and
 * each definition holds a list of data fields. Each field locates its value with a bit offset and
 * a bit size. Enum fields can also carry value and text pairs. No validation or behavior is
 * present.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LoadEep
{
    public enum ValType
    {
        None,
        Numeric,
        Enum,
    }

    [Serializable]
    public class EnumItemMy
    {
        public UInt32 Value {get; set;}
        public string Text  {get; set;}
    }

    [Serializable]
    public class DataField
    {
        /// <summary>
        /// Both values count bits, and nothing here checks that they are non-negative or fit any
        /// data length.
        /// </summary>
        public int           BitOffset      {get; set;}
        public int           BitSize        {get; set;}
        public string        Name           {get; set;}
        public ValType       ValueType      {get; set;}
        public double        Min            {get; set;}
        public double        Max            {get; set;}
        public double        Step           {get; set;}
        public double        Offset         {get; set;}
        public string        Unit           {get; set;}
        public int           UnitID         {get; set;}
        public int           ItemsHeapPointer {get; set;}
        /// <summary>
        /// Starts as null unless it is assigned. Each item pairs a raw unsigned value with its
        /// display text.
        /// </summary>
        public List<EnumItemMy> Items	    {get; set;}
    }

    [Serializable]
    public class EepDefinition
    {
        public string              EEP                 {get; set;}
        public string              Title                 {get; set;}
        public int                 DataFieldsHeapPointer {get; set;}
        public List<DataField>     DataFields          {get; set;}
    }

    [Serializable]
    public class EepDefinitionsContainer
    {
        /// <summary>
        /// Starts as null when constructed in code, so callers must create the list before adding
        /// definitions.
        /// </summary>
        public List<EepDefinition>     EepDefinitions        {get; set;}
    }
}
