/*
 * Declares, for each Strava table this connector exposes, the ordered list of columns to pull out
 * of one XML record node. Each SelectorXPath pairs a path string with an output column name and a
 * data type, and each SelectorFunction computes its value in a lambda that receives the record
 * node and a namespace manager. TableToSelector then maps table names (eTable member names) to
 * these lists, and two pairs of tables share one list instance. All state is static and is set up
 * by field initializers, which C# runs in textual order, so any field that another initializer
 * reads must be declared above it. FlattenXmlNodeList is the one helper, and it turns repeated
 * child elements into a comma-separated id string.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace StravaConnector 
{
    /// <summary>
    /// Holds only static data plus one private helper and is never instantiated. Callers outside
    /// this class reach the lists either directly through the internal fields or by table name
    /// through TableToSelector.
    /// </summary>
    internal class SELS
    {
        #region Fields

        /// <summary>
        /// In .NET custom format strings, 'T' and 'Z' are not format specifiers, so they must
        /// appear literally in the text, as in 2015-03-04T12:00:00Z. This field must stay above
        /// every list that reads it: the static initializers run top to bottom, and a list built
        /// before this field would capture a null FormatString.
        /// </summary>
        private static string _dateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Single-row athlete profile. The record's own id is emitted under the athlete_id column
        /// name, so it joins with the athlete_id columns of the other tables. The last three
        /// entries are functions rather than paths because clubs, bikes and shoes are repeated
        /// child elements. Each one is collapsed into a single comma-separated string of their ids.
        /// </summary>
        internal static readonly List<Selector> Athlete = new List<Selector>() 
        {
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_firstname, Name=StravaVars.CONST_firstname, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_lastname, Name=StravaVars.CONST_lastname, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_city, Name=StravaVars.CONST_city, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_state, Name=StravaVars.CONST_state, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_country, Name=StravaVars.CONST_country, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_sex, Name=StravaVars.CONST_sex, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_premium, Name=StravaVars.CONST_premium, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_created_at, Name=StravaVars.CONST_created_at, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_updated_at, Name=StravaVars.CONST_updated_at, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_follower_count, Name=StravaVars.CONST_follower_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_friend_count, Name=StravaVars.CONST_friend_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_mutual_friend_count, Name=StravaVars.CONST_mutual_friend_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_email, Name=StravaVars.CONST_email, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_weight, Name=StravaVars.CONST_weight, Type=eDataType.DOUBLE},
            new SelectorFunction() {Name = StravaVars.CONST_clubs_ids, GetValue =  (node, nsmgr) => FlattenXmlNodeList(node.SelectNodes(StravaVars.CONST_clubs), StravaVars.CONST_id), Type = eDataType.TEXT},
            new SelectorFunction() {Name = StravaVars.CONST_bikes_ids, GetValue =  (node, nsmgr) => FlattenXmlNodeList(node.SelectNodes(StravaVars.CONST_bikes), StravaVars.CONST_id), Type = eDataType.TEXT},
            new SelectorFunction() {Name = StravaVars.CONST_shoes_ids, GetValue =  (node, nsmgr) => FlattenXmlNodeList(node.SelectNodes(StravaVars.CONST_shoes), StravaVars.CONST_id), Type = eDataType.TEXT},
        };

        /// <summary>
        /// Registered under both the Friends and the Followers table names, so those two tables
        /// always have identical columns. Unlike Athlete, it reads the friend and follower fields
        /// and drops the counts, e-mail, weight and the gear and club lists. Editing this list
        /// changes both tables at once.
        /// </summary>
        internal static readonly List<Selector> FriendsAndFollowers = new List<Selector>() 
        {
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_firstname, Name=StravaVars.CONST_firstname, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_lastname, Name=StravaVars.CONST_lastname, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_city, Name=StravaVars.CONST_city, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_state, Name=StravaVars.CONST_state, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_country, Name=StravaVars.CONST_country, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_sex, Name=StravaVars.CONST_sex, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_friend, Name=StravaVars.CONST_friend, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_follower, Name=StravaVars.CONST_follower, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_premium, Name=StravaVars.CONST_premium, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_created_at, Name=StravaVars.CONST_created_at, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_updated_at, Name=StravaVars.CONST_updated_at, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
        };

        /// <summary>
        /// The record id is renamed to gear_id, which is the name Activities uses for its gear
        /// reference, so the two tables line up on that column. Bikes and shoes alike go through
        /// this one shape.
        /// </summary>
        internal static readonly List<Selector> Gear = new List<Selector>() 
        {
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_gear_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_primary, Name=StravaVars.CONST_primary, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_name, Name=StravaVars.CONST_name, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_distance, Name=StravaVars.CONST_distance, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_brand_name, Name=StravaVars.CONST_brand_name, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_model_name, Name=StravaVars.CONST_model_name, Type=eDataType.TEXT},            
            new SelectorXPath() {XPath=StravaVars.CONST_description, Name=StravaVars.CONST_description, Type=eDataType.TEXT},
        };

        /// <summary>
        /// Totals in this record sit in nested groups. Each entry reaches one value by joining a
        /// group constant and a field constant with "/", an XPath child step. It names the column
        /// by joining the same two constants with "_", so every nested value gets a distinct flat
        /// column name. The recent groups carry four fields (count, distance, elevation gain,
        /// achievement count), while the ytd and all-time groups carry only the first three.
        /// </summary>
        internal static readonly List<Selector> Stats = new List<Selector>() 
        {
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_biggest_ride_distance, Name=StravaVars.CONST_biggest_ride_distance, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_biggest_climb_elevation_gain, Name=StravaVars.CONST_biggest_climb_elevation_gain, Type=eDataType.DOUBLE},

            new SelectorXPath() {XPath=StravaVars.CONST_recent_ride_totals + "/" + StravaVars.CONST_count, Name=StravaVars.CONST_recent_ride_totals + "_" + StravaVars.CONST_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_recent_ride_totals + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_recent_ride_totals + "_" + StravaVars.CONST_distance , Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_recent_ride_totals + "/" + StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_recent_ride_totals + "_" + StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_recent_ride_totals + "/" + StravaVars.CONST_achievement_count, Name=StravaVars.CONST_recent_ride_totals + "_" + StravaVars.CONST_achievement_count , Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_ytd_ride_totals + "/" + StravaVars.CONST_count, Name=StravaVars.CONST_ytd_ride_totals + "_" + StravaVars.CONST_count , Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_ytd_ride_totals + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_ytd_ride_totals + "_" + StravaVars.CONST_distance , Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_ytd_ride_totals + "/" + StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_ytd_ride_totals + "_" + StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_all_ride_totals + "/" + StravaVars.CONST_count, Name=StravaVars.CONST_all_ride_totals + "_" + StravaVars.CONST_count , Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_all_ride_totals + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_all_ride_totals + "_" + StravaVars.CONST_distance , Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_all_ride_totals + "/" + StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_all_ride_totals + "_" + StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE},      

            new SelectorXPath() {XPath=StravaVars.CONST_recent_run_totals + "/" + StravaVars.CONST_count, Name=StravaVars.CONST_recent_run_totals + "_" + StravaVars.CONST_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_recent_run_totals + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_recent_run_totals + "_" + StravaVars.CONST_distance , Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_recent_run_totals + "/" + StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_recent_run_totals + "_" + StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_recent_run_totals + "/" + StravaVars.CONST_achievement_count, Name=StravaVars.CONST_recent_run_totals + "_" + StravaVars.CONST_achievement_count , Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_ytd_run_totals + "/" + StravaVars.CONST_count, Name=StravaVars.CONST_ytd_run_totals + "_" + StravaVars.CONST_count , Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_ytd_run_totals + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_ytd_run_totals + "_" + StravaVars.CONST_distance , Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_ytd_run_totals + "/" + StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_ytd_run_totals + "_" + StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_all_run_totals + "/" + StravaVars.CONST_count, Name=StravaVars.CONST_all_run_totals + "_" + StravaVars.CONST_count , Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_all_run_totals + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_all_run_totals + "_" + StravaVars.CONST_distance , Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_all_run_totals + "/" + StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_all_run_totals + "_" + StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE},
        };

        /// <summary>
        /// Each row is one effort record. The athlete id comes from a nested athlete element, and
        /// the record's own id becomes kom_id. Segment details are read from the nested segment
        /// element and renamed with segment_ prefixes, so they cannot collide with the effort's own
        /// name and distance columns.
        /// </summary>
        internal static readonly List<Selector> KOMs = new List<Selector>() 
        {
            new SelectorXPath() {XPath=StravaVars.CONST_athlete + "/" + StravaVars.CONST_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_kom_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_name, Name=StravaVars.CONST_name, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_elapsed_time, Name=StravaVars.CONST_elapsed_time, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_moving_time, Name=StravaVars.CONST_moving_time, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_start_date, Name=StravaVars.CONST_start_date, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_start_date_local, Name=StravaVars.CONST_start_date_local, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_distance, Name=StravaVars.CONST_distance, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_id, Name=StravaVars.CONST_segment_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_name, Name=StravaVars.CONST_segment_name, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_activity_type, Name=StravaVars.CONST_segment_activity_type, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_distance, Name=StravaVars.CONST_segment_distance, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_average_grade, Name=StravaVars.CONST_segment_average_grade, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_maximum_grade, Name=StravaVars.CONST_segment_maximum_grade, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_city, Name=StravaVars.CONST_segment_city, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_state, Name=StravaVars.CONST_segment_state, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_country, Name=StravaVars.CONST_segment_country, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_segment + "/" + StravaVars.CONST_hazardous, Name=StravaVars.CONST_segment_hazardous, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_kom_rank, Name=StravaVars.CONST_kom_rank, Type=eDataType.INTEGER},
        };

        /// <summary>
        /// Shared by the Activities and FriendsActivities tables, so both get exactly these columns
        /// in this order. The owning athlete is read from the nested athlete element, and the
        /// record id becomes activity_id. Coordinates are built by the two function entries below,
        /// and the map id is exposed under the route_id column name.
        /// </summary>
        internal static readonly List<Selector> Activities = new List<Selector>()
        {
            new SelectorXPath() {XPath=StravaVars.CONST_athlete + "/" + StravaVars.CONST_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_activity_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_name, Name=StravaVars.CONST_name, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_distance, Name=StravaVars.CONST_distance, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_moving_time, Name=StravaVars.CONST_moving_time, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_elapsed_time, Name=StravaVars.CONST_elapsed_time, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_total_elevation_gain, Name=StravaVars.CONST_total_elevation_gain, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_elev_high, Name=StravaVars.CONST_elev_high, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_elev_low, Name=StravaVars.CONST_elev_low, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_type, Name=StravaVars.CONST_type, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_start_date, Name=StravaVars.CONST_start_date, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_start_date_local, Name=StravaVars.CONST_start_date_local, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_timezone, Name=StravaVars.CONST_timezone, Type=eDataType.TEXT},
            new SelectorFunction()
            {
                Name = StravaVars.CONST_start_latlng,
                GetValue = (node, nsmgr) =>
                {
                    // The predicates [1] and [2] are 1-based XPath positions that select the first
                    // and second repeated child elements of this name. The pair is read as two
                    // separate coordinate nodes, not as a single node.
                    XmlNode start_latlng_1 = node.SelectSingleNode(StravaVars.CONST_start_latlng + "[1]");
                    XmlNode start_latlng_2 = node.SelectSingleNode(StravaVars.CONST_start_latlng + "[2]");

                    string result = string.Empty;
                    // Both coordinates must be present and non-empty. A half pair, such as a
                    // missing second element, produces the empty string rather than a dangling
                    // value with a lone comma.
                    if ((start_latlng_1 != null && !string.IsNullOrEmpty(start_latlng_1.InnerText)) && (start_latlng_2 != null && !string.IsNullOrEmpty(start_latlng_2.InnerText)))
                    {
                        // For example, child values 51.5 and -0.12 produce "51.5,-0.12" in that
                        // document order.
                        result = start_latlng_1.InnerText + "," + start_latlng_2.InnerText;
                    }
                    return result;
                },
                Type = eDataType.TEXT
            },
            new SelectorFunction()
            {
                Name = StravaVars.CONST_end_latlng,
                GetValue = (node, nsmgr) =>
                {
                    // Same pairing rule as the start coordinate, applied to the end coordinate
                    // elements; the local variable names are reused from the start block. An
                    // activity without end coordinates yields an empty string.
                    XmlNode start_latlng_1 = node.SelectSingleNode(StravaVars.CONST_end_latlng + "[1]");
                    XmlNode start_latlng_2 = node.SelectSingleNode(StravaVars.CONST_end_latlng + "[2]");

                    string result = string.Empty;
                    if ((start_latlng_1 != null && !string.IsNullOrEmpty(start_latlng_1.InnerText)) && (start_latlng_2 != null && !string.IsNullOrEmpty(start_latlng_2.InnerText)))
                    {
                        result = start_latlng_1.InnerText + "," + start_latlng_2.InnerText;
                    }
                    return result;
                },
                Type = eDataType.TEXT
            },
            new SelectorXPath() {XPath=StravaVars.CONST_achievement_count, Name=StravaVars.CONST_achievement_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_kudos_count, Name=StravaVars.CONST_kudos_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_comment_count, Name=StravaVars.CONST_comment_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_athlete_count, Name=StravaVars.CONST_athlete_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_photo_count, Name=StravaVars.CONST_photo_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_total_photo_count, Name=StravaVars.CONST_total_photo_count, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_map + "/" + StravaVars.CONST_id, Name=StravaVars.CONST_route_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_trainer, Name=StravaVars.CONST_trainer, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_commute, Name=StravaVars.CONST_commute, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_manual, Name=StravaVars.CONST_manual, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_private, Name=StravaVars.CONST_private, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_flagged, Name=StravaVars.CONST_flagged, Type=eDataType.BOOLEAN},
            new SelectorXPath() {XPath=StravaVars.CONST_workout_type, Name=StravaVars.CONST_workout_type, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_gear_id, Name=StravaVars.CONST_gear_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_average_speed, Name=StravaVars.CONST_average_speed, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_max_speed, Name=StravaVars.CONST_max_speed, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_has_kudoed, Name=StravaVars.CONST_has_kudoed, Type=eDataType.BOOLEAN},
        };

        /// <summary>
        /// The fields here sit directly on each leaderboard entry, athlete_id included. Paths and
        /// column names therefore match one to one, with no nesting or renaming.
        /// </summary>
        internal static readonly List<Selector> SegmentLeaderboards = new List<Selector>()
        {
            new SelectorXPath() {XPath=StravaVars.CONST_athlete_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_athlete_name, Name=StravaVars.CONST_athlete_name, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_athlete_gender, Name=StravaVars.CONST_athlete_gender, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_average_hr, Name=StravaVars.CONST_average_hr, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_average_watts, Name=StravaVars.CONST_average_watts, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_distance, Name=StravaVars.CONST_distance, Type=eDataType.DOUBLE},
            new SelectorXPath() {XPath=StravaVars.CONST_moving_time, Name=StravaVars.CONST_moving_time, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_elapsed_time, Name=StravaVars.CONST_elapsed_time, Type=eDataType.INTEGER},
            new SelectorXPath() {XPath=StravaVars.CONST_start_date, Name=StravaVars.CONST_start_date, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_start_date_local, Name=StravaVars.CONST_start_date_local, Type=eDataType.DATETIME, FormatString=_dateTimeFormat},
            new SelectorXPath() {XPath=StravaVars.CONST_activity_id, Name=StravaVars.CONST_activity_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_effort_id, Name=StravaVars.CONST_effort_id, Type=eDataType.TEXT},
            new SelectorXPath() {XPath=StravaVars.CONST_rank, Name=StravaVars.CONST_rank, Type=eDataType.INTEGER},
        };

        /// <summary>
        /// Private columns that both route tables share. It must be declared above ListRoutes and
        /// Route, because those initializers copy it. If it were moved below them, the copy
        /// constructor would receive null and throw, which fails the type initializer and makes
        /// every use of this class fail.
        /// </summary>
        private static readonly List<Selector> BaseRoutes = new List<Selector>()
        {
            new SelectorXPath() {XPath=StravaVars.CONST_id, Name=StravaVars.CONST_route_id, Type=eDataType.TEXT },
            new SelectorXPath() {XPath=StravaVars.CONST_athlete + "/" + StravaVars.CONST_id, Name=StravaVars.CONST_athlete_id, Type=eDataType.TEXT },
            new SelectorXPath() {XPath=StravaVars.CONST_description, Name=StravaVars.CONST_description, Type=eDataType.TEXT },
            new SelectorXPath() {XPath=StravaVars.CONST_distance, Name=StravaVars.CONST_distance, Type=eDataType.DOUBLE },
            new SelectorXPath() {XPath=StravaVars.CONST_elevation_gain, Name=StravaVars.CONST_elevation_gain, Type=eDataType.DOUBLE },
            new SelectorXPath() {XPath=StravaVars.CONST_map + "/" + StravaVars.CONST_id, Name=StravaVars.CONST_map_id, Type=eDataType.TEXT },
            new SelectorXPath() {XPath=StravaVars.CONST_name, Name=StravaVars.CONST_name, Type=eDataType.TEXT },
            new SelectorXPath() {XPath=StravaVars.CONST_private, Name=StravaVars.CONST_private, Type=eDataType.BOOLEAN },
            new SelectorXPath() {XPath=StravaVars.CONST_starred, Name=StravaVars.CONST_starred, Type=eDataType.BOOLEAN },
            new SelectorXPath() {XPath=StravaVars.CONST_type, Name=StravaVars.CONST_type, Type=eDataType.INTEGER },
        };

        /// <summary>
        /// The copy constructor makes a separate list holding the same Selector objects. Later
        /// changes to the list structure of Route or BaseRoutes do not change this one, but
        /// changing a shared Selector's properties would show up in all three.
        /// </summary>
        internal static readonly List<Selector> ListRoutes = new List<Selector>(BaseRoutes);

        /// <summary>
        /// The base columns are copied first, and then the collection initializer appends the
        /// function entry. Route therefore has every ListRoutes column in the same order, followed
        /// by segment_ids as its last column.
        /// </summary>
        internal static readonly List<Selector> Route = new List<Selector>(BaseRoutes)
        {
            new SelectorFunction()
            {
                // Gathers the ids of the route's repeated segment child elements into one
                // comma-separated value. For example, segments with ids 7 and 9 give "7,9".
                Name = StravaVars.CONST_segment_ids,
                GetValue = (node, nsmgr) => FlattenXmlNodeList(node.SelectNodes(StravaVars.CONST_segments), StravaVars.CONST_id),
                Type = eDataType.TEXT
            },
        };

        /// <summary>
        /// Keys are the enum member names produced by ToString, so a lookup must use the same
        /// spelling, for example eTable.Stats.ToString(). Friends and Followers map to one list
        /// instance, as do Activities and FriendsActivities. This field is declared after every
        /// list it references, so each one is already built when it is added.
        /// </summary>
        internal static IReadOnlyDictionary<string, List<Selector>> TableToSelector = new Dictionary<string, List<Selector>>()
            .EXT_AddTo(eTable.Athlete.ToString(), Athlete)
            .EXT_AddTo(eTable.Friends.ToString(), FriendsAndFollowers)
            .EXT_AddTo(eTable.Followers.ToString(), FriendsAndFollowers)
            .EXT_AddTo(eTable.Gear.ToString(), Gear)
            .EXT_AddTo(eTable.Stats.ToString(), Stats)
            .EXT_AddTo(eTable.KOMs.ToString(), KOMs)
            .EXT_AddTo(eTable.Activities.ToString(), Activities)
            .EXT_AddTo(eTable.FriendsActivities.ToString(), Activities)
            .EXT_AddTo(eTable.SegmentLeaderboards.ToString(), SegmentLeaderboards)
            .EXT_AddTo(eTable.Route.ToString(), Route)
            .EXT_AddTo(eTable.ListRoutes.ToString(), ListRoutes);
        #endregion Fields

        #region Methods

        /// <summary>
        /// Returns a comma-separated string of the text of the child element named key under each
        /// node in the list. The order follows the order of the nodes in the list.
        /// </summary>
        private static string FlattenXmlNodeList(XmlNodeList nodes, string key)
        {
            // Both a null list and an empty one yield "", which matches what string.Join returns
            // below when no node contributes an id. Callers therefore only ever see a string,
            // never null.
            if (nodes == null || nodes.Count == 0) return "";

            List<string> ids = new List<string>();
            foreach (XmlNode n in nodes)
            {
                // The XmlNode string indexer returns the first direct child element with that
                // name, or null. Nodes with no such child or with empty text are skipped instead
                // of adding blank entries. For example, three nodes with ids 10, none and 20 give
                // "10,20".
                if (n[key] != null && !String.IsNullOrEmpty(n[key].InnerText))
                    ids.Add(n[key].InnerText);                
            }
            // No escaping is applied, so an id whose text contains a comma would not be told apart
            // from two ids after this join.
            return string.Join(",", ids);
        }

        #endregion Methods
    }
}
