/*
 * Renders merged consensus statistics as an SVG flower. Each node gets a sector of the ring
 * between radius 16 and 50, sized by its share of all keys. Inside that sector, a bar chart of the
 * node's key count per slot runs outward from the inner circle to the outer one. Source must be
 * set before GenerateSvg is called, and its Distribution table must carry one N{ID} column per
 * node.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Common;
using Common.Logging;

namespace BRIVOTEC.Consensus.Statistics
{
    internal class FlowerBuilder
    {
        public DataSet Source
        {
            get;
            set;
        }

        /// <summary>
        /// These accessors look up tables by name on each access, so Source must contain tables
        /// called Node, Distribution and Summary, and Summary must hold at least one row.
        /// </summary>
        protected int NumberOfNodes => (int)Summary[ nameof( NumberOfNodes ) ];
        protected DataRowCollection Nodes => Source.Tables[ "Node" ].Rows;
        protected DataRowCollection Distribution => Source.Tables[ "Distribution" ].Rows;
        protected DataRow Summary => Source.Tables[ "Summary" ].Rows[ 0 ];


        protected const string SVG = "http://www.w3.org/2000/svg"; // scalable vector graphics

        private void Trace( string message )
        {
            Log.CreateDebug().WithHeader( "[{0,-30}] {1}", this, message ).Submit();
        }

        public void GenerateSvg( in Stream result )
        {
            var start = 0.0;
            var full = 2.0 * Math.PI;           // 360° in rad
            var dotboundouter = 50.0;
            var dotbounddinner = 16.0;          // inner sperr kreis
            var drawlimits = false;
            var drawdebug = true;

            // Total keys across all nodes. Each node's sector angle is its own key count divided
            // by this total, so when every node has zero keys the angles become NaN.
            var numberofkeys = Nodes.Cast<DataRow>( ).Sum( r => (int)r["NumberOfKeys"] );
            var firstslot = (double)Summary["FirstSlot"];
            var lastslot = (double)Summary["LastSlot"];
            var quotient = (int)Summary["IntervalQuotient"];

            using var doc = XmlWriter.Create( result, new() { Indent = true } );

            var s = doc;
            var width = 140.0;
            var height = 140.0;

            // The picture is 140 by 140, and the group below moves the origin to its centre (70,
            // 70), so the outer circle of radius 50 fits inside.
            s.WriteStartElement( "svg", SVG );
            s.WriteAttributeString( "width", width.ToString( ) );
            s.WriteAttributeString( "height", height.ToString( ) );
            s.WriteAttributeString( "viewbox", "0 0 600 600" );
            s.WriteStartElement( "style" );
            s.WriteString(@"
                    .axis { stroke: lightgray; stroke-width: 0.2; }
                    .limit { stroke: lightblue; stroke-width: 0.2; fill: transparent; }
                    .blue { stroke: lightblue; stroke-width: 0.2; fill: transparent; }
                    .green { stroke: green; stroke-width: 0.2; fill: transparent; }
                    .bar { stroke: blue; stroke-width: 0.2; fill: blue; }
                    ");
            s.WriteEndElement( );

            s.WriteStartElement( "g" );
            s.WriteAttributeString( "transform", "translate(" + with2( width / 2.0 ) + "," + with2( height / 2.0 ) + ")" );

            if( drawlimits || drawdebug )
            {
                s.WriteStartElement( "circle" );
                s.WriteAttributeString( "class", "limit" );
                s.WriteAttributeString( "cx", "0" );
                s.WriteAttributeString( "cy", "0" );
                s.WriteAttributeString( "r", with2( dotbounddinner ) );
                s.WriteEndElement( );
            }

            if( drawlimits || drawdebug )
            {
                s.WriteStartElement( "circle" );
                s.WriteAttributeString( "class", "limit" );
                s.WriteAttributeString( "cx", "0" );
                s.WriteAttributeString( "cy", "0" );
                s.WriteAttributeString( "r", with2( dotboundouter ) );
                s.WriteEndElement( );
            }

            foreach( DataRow node in Nodes )
            {
                var nok = (int)node["NumberOfKeys"];
                // Sector angle in radians. Nodes with 30 and 10 keys give a total of 40 and arcs
                // of 3π/2 and π/2, laid one after the other starting at angle 0.
                var arc = nok * full / numberofkeys;
                var id = (int)node["ID"];
                var middle = arc / 2.0;
                // gamma is the middle angle of the sector; because the SVG y axis points down,
                // larger angles turn clockwise on screen.
                var gamma = start + middle;

                if( drawlimits )
                {
                    s.WriteStartElement( "line" );
                    s.WriteAttributeString( "class", "limit" );
                    s.WriteAttributeString( "x1", with2( dotbounddinner * Math.Cos( start ) ) );
                    s.WriteAttributeString( "y1", with2( dotbounddinner * Math.Sin( start ) ) );
                    s.WriteAttributeString( "x2", with2( dotboundouter * Math.Cos( start ) ) );
                    s.WriteAttributeString( "y2", with2( dotboundouter * Math.Sin( start ) ) );
                    s.WriteEndElement( );
                }

                // Point where the sector's middle ray meets the inner circle; the node's bar group
                // is anchored here.
                var x1 = dotbounddinner * Math.Cos( gamma );
                var y1 = dotbounddinner * Math.Sin( gamma );
                if( drawlimits )
                {
                    s.WriteStartElement( "line" );
                    s.WriteAttributeString( "class", "axis" );
                    s.WriteAttributeString( "x1", with2( x1 ) );
                    s.WriteAttributeString( "y1", with2( y1 ) );
                    s.WriteAttributeString( "x2", with2( dotboundouter * Math.Cos( gamma ) ) );
                    s.WriteAttributeString( "y2", with2( dotboundouter * Math.Sin( gamma ) ) );
                    s.WriteEndElement( );
                }

                // Slots from firstslot to lastslot map linearly onto the 34-unit span between the
                // circles, with slope turning a slot offset into a distance, so firstslot lands on
                // the inner circle and lastslot on the outer one; if all slots are equal, delta is
                // zero and the positions are not finite.
                var delta = lastslot - firstslot;
                var slotwidth = quotient * delta;

                var span = dotboundouter - dotbounddinner;
                var slope = span / delta;
                // Bar width: a slot step of 1/quotient covers slope/quotient, and each bar takes
                // 69 percent of that step.
                var megafraction = .69 * span / slotwidth;

                // rayl and rayr are the arc lengths of half the sector at the inner and outer
                // radius, and rayh is their mean, which bounds bar height further down.
                var rayl = middle * dotbounddinner;
                var rayr = middle * dotboundouter;
                var rayh = rayl + ( rayr - rayl ) / 2;
                var rayhwidth = 4.0 * rayr / nok;

                s.WriteStartElement( "g" );
                // Translating to (x1, y1) and rotating by gamma in degrees puts the local x axis
                // along the sector's middle ray, so bars need only plain x offsets from the inner
                // circle.
                s.WriteAttributeString( "transform", " translate(" + with2( x1 ) + ", " + with2( y1 ) + ") rotate(" + with2( Rad2Deg( gamma ) ) + ")" );

                if( drawlimits )
                {
                    // enclosure
                    s.WriteStartElement( "line" );
                    s.WriteAttributeString( "class", "blue" );
                    s.WriteAttributeString( "x1", "0" );
                    s.WriteAttributeString( "y1", "0" );
                    s.WriteAttributeString( "x2", "0" );
                    s.WriteAttributeString( "y2", with2( rayl ) );
                    s.WriteEndElement( );

                    // enclosure
                    s.WriteStartElement( "line" );
                    s.WriteAttributeString( "class", "blue" );
                    s.WriteAttributeString( "x1", with2( span ) );
                    s.WriteAttributeString( "y1", "0" );
                    s.WriteAttributeString( "x2", with2( span ) );
                    s.WriteAttributeString( "y2", with2( rayr ) );
                    s.WriteEndElement( );

                    // width indicator
                    s.WriteStartElement( "line" );
                    s.WriteAttributeString( "class", "green" );
                    s.WriteAttributeString( "x1", "0" );
                    s.WriteAttributeString( "y1", with2( rayh ) );
                    s.WriteAttributeString( "x2", with2( span ) );
                    s.WriteAttributeString( "y2", with2( rayh ) );
                    s.WriteEndElement( );
                }

                // Distribution

                var tag = "N" + id.ToString( );
                // Largest count in this node's column, ignoring DBNull cells. DefaultIfEmpty gives
                // 0 for a node with no populated slots; that makes megaheight infinite, but it is
                // never used then, since there is no int cell to draw.
                var maxnok = Distribution.Cast<DataRow>( ).Select( r => r[tag] ).OfType<int>( ).DefaultIfEmpty( 0 ).Max( );
                // The tallest bar reaches 80 percent of rayh on each side of the axis, because
                // every bar spans from -barheight to +barheight.
                var megaheight = .80 * rayh / maxnok;
                foreach( DataRow row in Distribution )
                {
                    var slot = (double)row["Slot"];
                    var nokslot = row[tag];   // may be DBNull as the slot might be unpopulated
                    // Only int cells produce a bar; DBNull cells, for slots this node did not
                    // report, are skipped.
                    switch( nokslot )
                    {
                        case int value:
                            var pos = ( slot - firstslot ) * slope;
                            var barheight = value * megaheight;
                            s.WriteStartElement( "rect" );
                            s.WriteAttributeString( "class", "bar" );
                            s.WriteAttributeString( "x", with2( pos ) );
                            s.WriteAttributeString( "y", with2( -barheight ) );
                            s.WriteAttributeString( "width", with2( megafraction ) );
                            s.WriteAttributeString( "height", with2( 2.0 * barheight ) );
                            s.WriteEndElement( );
                            break;
                    }
                }

                // Closes the node's group; start then advances, so the next sector begins where
                // this one ends.
                s.WriteEndElement( );

                start += arc;
            }

            // Closes the centring group and then the svg root; disposing the writer at the end of
            // the method flushes the output to the stream.
            s.WriteEndElement( );

            s.WriteEndElement( );

            // Uses the invariant culture, so attributes always carry a point decimal separator.
            string with2( double value ) { return value.ToString( CultureInfo.InvariantCulture ); }

            // SVG rotate expects degrees, so the radian angle is converted, for example π/2 to 90.
            static double Rad2Deg( double daxis ) => 180 * daxis / Math.PI;
        }
    }
}
