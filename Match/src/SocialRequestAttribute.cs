/*
 * Field-only attribute holding an id, message text and resource value set once at construction;
 * GetAdjustedResourceValue returns the stored value unchanged, which is 0 when omitted.
 */
using System;

namespace Match
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SocialRequestAttribute : Attribute
    {
        public string Id { get; private set; }
        public string Message { get; private set; }
        public int ResourceValue { get; private set; }

        public SocialRequestAttribute(string id, string message, int resourceValue = 0)
        {
            Id = id;
            Message = message;
            ResourceValue = resourceValue;
        }

        public int GetAdjustedResourceValue()
        {
            return ResourceValue;
        }
    }
}
