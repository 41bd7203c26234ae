// Stand-in for LINQ to SQL (System.Data.Linq), which is not served for .NET:
// it holds only the mapping attribute that the table classes carry.
using System;

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
