/*
 * An attribute holding an optional Name string, set by constructor or property.
 */
using System;

namespace MyWeb.Models
{
    public class DBTableAttribute : Attribute
    {
        public string Name { get; set; }

        /// <summary>
        /// Leaves Name null when no name is passed.
        /// </summary>
        public DBTableAttribute() { }
        public DBTableAttribute(string name)
        {
            Name = name;
        }
    }
}
