/*
 * Holds one upload: two images, an id newly generated per instance, and a flag marking
 * transmission.
 */
using System;

namespace TALDEVAN.Models.Validate
{
    public class EspValidateUpload
    { 
        public Guid Id { get; set; } = Guid.NewGuid();
        public byte[] image1 { get; set; }
        public byte[] image2 { get; set; }
        public bool IsTransmit { get; set; }
    }
}
