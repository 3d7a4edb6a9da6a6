/*
 * Model contract with a Guid Id, a settable change timestamp and a string key getter.
 */
using System;

namespace TALDEVAN.Models
{
    public interface IBaseModel
    {
        Guid Id { get; set; }

        DateTimeOffset ChangeDate { get; set; }

        string GetKey();
    }
}
