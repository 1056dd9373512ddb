/*
 * Describes how to page, sort and filter a message listing. WithFilter appends a property/value
 * pair and returns the same instance, so calls can be chained.
 */
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class MessageReadingFilter
    {
        public string Property;
        public string Value;
    }

    public class MessageReadingParameters
    {

        public int Offset;

        public int Fetch;

        public string SortingKey;

        public bool Descending;

        public List<MessageReadingFilter> Filters;

        public MessageReadingParameters WithFilter(string property, string value)
        {
            // The list is created lazily, so Filters stays null until the first filter is added.
            Filters = Filters ?? new List<MessageReadingFilter>();
            Filters.Add(new MessageReadingFilter { Property = property, Value = value });
            return this;
        }

    }
}
