/*
 * Defines value-like records for file associations: FileExtension normalizes an extension to begin
 * with a dot, and FileType groups a named type with its description, parameters, extension list
 * and icon, each comparing equal by name alone.
 */
using System;
using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// A file extension, always starting with a dot.
    /// </summary>
    public class FileExtension
    {
        public FileExtension(string name)
        {
            // "txt" becomes ".txt" and ".txt" stays as it is; null or empty passes through
            // unchanged.
            if (!string.IsNullOrEmpty(name) && name[0] != '.')
            {
                name = '.' + name;
            }
            Name = name;
        }

        public string Name { get; private set; }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileExtension);
        }

        public bool Equals(FileExtension e)
        {
            // Comparison is ordinal and case-sensitive, so ".TXT" and ".txt" are different
            // extensions.
            return e != null && Name.Equals(e.Name);
        }
    }

    /// <summary>
    /// FileType is a tuple of the name of the file type, its description, the possible extensions,
    /// and the parameters the file type implies (if any).
    /// </summary>
    public class FileType
    {
        public FileType(string name, string description, string parameters)
        {
            this.Name = name;
            this.Description = description;
            this.Parameters = parameters;
            // Starts empty; callers add extensions after construction.
            this.Extensions = new List<FileExtension>();
        }

        public String Name { get; private set; }
        public String Description { get; private set; }
        public IList<FileExtension> Extensions { get; private set; }
        public String Parameters { get; private set; }

        public IIcon Icon;

        public override bool Equals(object obj)
        {
            return Equals(obj as FileType);
        }

        public bool Equals(FileType other)
        {
            if (other == null) 
                return false;
            
            // Only Name decides equality; two types with the same name but different descriptions,
            // parameters or extensions are equal.
            return this.Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0.
            if (this.Name != null)
                return this.Name.GetHashCode();
            else
                return 0;
        }
    }
}
