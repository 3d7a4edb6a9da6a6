/*
 * Describes a reference by its type and number, plus its kind and container type.
 */
using System;

namespace TALDEVAN.Models
{
    public class ReferenceType
    {

        public string Type { get; set; }
        public string Number { get; set; }


        public ReferenceKind Kind { get; set; }
        public string ContainerType { get; set; }

    }
}
