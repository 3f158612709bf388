/*
 * Holds a physician's name parts and contact fields, each starting as an empty string rather than
 * null. The name constructor splits one text into last name, first name and middle initial, and
 * Name joins them back into the comma form.
 */
using System;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A referring physician of the physician table. Name is "Last, First MI"; the constructor
    /// with a name splits such a text (or the DICOM form "Last^First^MI") into its parts.
    /// </summary>
    public class Physician
    {
        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MI { get; set; }

        public string NPI { get; set; }

        public string Specialty { get; set; }

        public string Phone { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Starting every field empty lets Name and callers concatenate without null checks; the
        /// name constructor runs this first through this().
        /// </summary>
        public Physician()
        {
            LastName = string.Empty;
            FirstName = string.Empty;
            MI = string.Empty;
            NPI = string.Empty;
            Specialty = string.Empty;
            Phone = string.Empty;
            Fax = string.Empty;
            Email = string.Empty;
        }

        public Physician(string name)
            : this()
        {
            if (string.IsNullOrEmpty(name))
                return;
            // A caret anywhere selects the DICOM split into all components; otherwise only the
            // first comma splits, so "Smith, John A" gives "Smith" and " John A".
            string[] parts = name.Contains("^") ? name.Split('^') : name.Split(new char[] { ',' }, 2);
            LastName = parts[0].Trim();
            // A text with no separator becomes the whole last name.
            if (parts.Length < 2)
                return;
            string rest = parts[1].Trim();
            if (name.Contains("^"))
            {
                FirstName = rest;
                if (parts.Length > 2)
                    MI = parts[2].Trim();
                return;
            }
            // Without carets the last space sets off the middle initial: "John A" gives first
            // "John" and MI "A", while "John" alone (no space, -1) stays whole as the first name.
            int space = rest.LastIndexOf(' ');
            if (space > 0)
            {
                FirstName = rest.Substring(0, space).Trim();
                MI = rest.Substring(space + 1).Trim();
            }
            else
                FirstName = rest;
        }

        public string Name
        {
            get
            {
                // The comma is left out when FirstName is empty and the space when MI is empty, so
                // "Smith" comes back as "Smith".
                string name = LastName;
                if (!string.IsNullOrEmpty(FirstName))
                    name = name + ", " + FirstName;
                if (!string.IsNullOrEmpty(MI))
                    name = name + " " + MI;
                return name;
            }
        }
    }
}
