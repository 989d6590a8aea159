// MicroStation stand-in: a plain replacement, written from TitleBlock's calls, of the part of the
// Bentley.ECObjects and Bentley.EC.Persistence APIs (schemas, instances, queries) that the add-in uses.
using System;
using System.Collections.Generic;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace Bentley.ECObjects
{
    public class ECObjectsException : Exception
    {
        public class CantConvert : ECObjectsException { }
        public class NullValue : ECObjectsException { }
        public class ReadOnly : ECObjectsException { }
        public class Validation : ECObjectsException { }
    }
}

namespace Bentley.ECObjects.Schema
{
    public enum SchemaMatchType
    {
        LatestCompatible
    }

    public interface IECClass
    {
    }

    public interface IECProperty
    {
        string Name { get; }
    }

    public interface IECSchema
    {
        IECClass[] GetClasses();
    }

    public static class ECNameValidation
    {
        /// <summary>
        /// Leaves name as given, whereas ECObjects rewrites characters that are not valid in an EC
        /// name into valid ones.
        /// </summary>
        public static bool EncodeToValidName(ref string name, bool encodeSpaces) => true;
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue
    {
        IECProperty Property { get; }
        string AccessString { get; }
        string StringValue { get; set; }
    }

    public interface IECInstance : IEnumerable<IECPropertyValue>
    {
        IECPropertyValue GetPropertyValue(string accessString);

        IECPropertyValue FindPropertyValue(string accessString, bool includeNulls, bool includeReadOnly, bool includeStructs);

        IEnumerator<IECPropertyValue> GetEnumerator(bool includeNulls, bool includeStructs);
    }
}

namespace Bentley.EC.Persistence.Query
{
    public class SelectCriteria
    {
        public bool SelectAllProperties { get; set; }
    }

    public class ECQuery
    {
        public ECQuery(params IECClass[] searchClasses)
        {
        }

        public SelectCriteria SelectClause { get; } = new SelectCriteria();
    }
}
