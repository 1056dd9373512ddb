/*
 * Names a publisher together with a publication time and a version number.
 */
using System;

namespace DORLERIA.Publications.Data
{
    public class PublisherInfo
    {
        public string PublisherName;
        public DateTime PublicationTime;
        public int Version;
    }
}
