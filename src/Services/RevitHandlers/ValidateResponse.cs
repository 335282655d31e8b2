/*
 * Carries an id and a state string. ValidUntil may be null when no time is given.
 */
using System;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    public class ValidateResponse
    {
        public string Id { get; set; }
        public string State { get; set; }
        public DateTime? ValidUntil { get; set; }
    }
}
