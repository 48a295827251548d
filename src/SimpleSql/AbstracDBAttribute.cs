/*
 * Defines attribute types that each store one Name string given at construction; the table and
 * column variants add nothing but their distinct type.
 */
using System;

namespace SimpleSql
{
    public abstract class AbstracDBAttribute : Attribute
    {
        public string Name { get; set; }

        public AbstracDBAttribute(string name)
        {
            Name = name;
        }
    }


    public class DBTableAttribute : AbstracDBAttribute
    {        
        public DBTableAttribute(string name) : base(name) { }
    }


    public class DBColumnAttribute : AbstracDBAttribute
    {        
        public DBColumnAttribute(string name) : base(name) { }
    }
}
