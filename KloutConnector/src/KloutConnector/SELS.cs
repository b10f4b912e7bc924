/*
 * Defines three fixed column layouts as lists of XPath selectors: one for score results, one for
 * topic results and one for influence results. Each list starts with a status column and ends with
 * two cache columns; all three of these have an empty XPath and a DefaultValue instead of a path.
 * The columns in between map a name to an XPath into the response data. A static constructor
 * builds all three lists once, and callers read them through the static fields.
 */
using System.Collections.Generic ;
using APIConnectorInterfaces ;
using APIConnectorInterfaces.Tables_and_Data.Sels ;

namespace KloutConnector
{
  /// <summary>
  /// Holds only the status column name and the three selector lists; it has no behaviour beyond
  /// building them.
  /// </summary>
  internal static class SELS
  {
    /// <summary>
    /// Shared name of the first column in every list, so status can be read under one name
    /// whichever layout produced the row.
    /// </summary>
    internal const string STATUS_COL = "status"    ;

    /// <summary>
    /// These fields are not readonly and the lists are mutable, so code that changes them changes
    /// the layout for every later user in the process.
    /// </summary>
    internal static List<Selector> SCORE ;
    internal static List<Selector> TOPICS;
    internal static List<Selector> INFLUENCEXX;

    /// <summary>
    /// Runs once, before the first access to any of the static fields, so the lists are never null
    /// when read through them. Reading the const STATUS_COL alone does not need this constructor.
    /// </summary>
    static SELS()
    {
      // Score paths are relative to the score object itself, for example "scoreDelta/dayChange"
      // for the daily change; the status column falls back to "OK" and the two cache columns to an
      // empty string.
      SCORE     =  new List <Selector> (){new SelectorXPath ( null ){ Name = STATUS_COL      , XPath = ""                          , DefaultValue = "OK"                   },
                                          new SelectorXPath ( null ){ Name = "score"         , XPath = "score"                                                     },
                                          new SelectorXPath ( null ){ Name = "score_bucket"  , XPath = "bucket"                                                    },
                                          new SelectorXPath ( null ){ Name = "dayChange"     , XPath = "scoreDelta/dayChange"                                      },
                                          new SelectorXPath ( null ){ Name = "weekChange"    , XPath = "scoreDelta/weekChange"                                     },
                                          new SelectorXPath ( null ){ Name = "monthChange"   , XPath = "scoreDelta/monthChange"                                    },
                                          new SelectorXPath ( null ){ Name = CONSTS.COL_NAME_DalnebexFromCache, XPath = "", DefaultValue = ""                           },
                                          new SelectorXPath ( null ){ Name = CONSTS.COL_NAME_DalnebexCachedAt, XPath ="" , DefaultValue = ""                            }};
                 
      // Topic columns are top-level properties of each topic element, named after the columns they
      // fill.
      TOPICS    =  new List <Selector> (){new SelectorXPath ( null ){ Name = STATUS_COL      , XPath = ""                          , DefaultValue = "OK"            },
                                          new SelectorXPath ( null ){ Name = "id"            , XPath = "id"                                                     },
                                          new SelectorXPath ( null ){ Name = "displayName"   , XPath = "displayName"                                            },
                                          new SelectorXPath ( null ){ Name = "name"          , XPath = "name"                                                   },
                                          new SelectorXPath ( null ){ Name = "slug"          , XPath = "slug"                                                   },
                                          new SelectorXPath ( null ){ Name = "imageUrl"      , XPath = "imageUrl"                                               },
                                          new SelectorXPath ( null ){ Name = CONSTS.COL_NAME_DalnebexFromCache, XPath = "", DefaultValue = ""                    },
                                          new SelectorXPath ( null ){ Name = CONSTS.COL_NAME_DalnebexCachedAt, XPath ="" , DefaultValue = ""                     }};
                 
      // Influence paths sit under "payload", and score deltas are read from "payload/scoreDeltas",
      // not "scoreDelta" as in SCORE, so the two lists cannot be swapped. The extra "type" column
      // has an empty XPath and defaults to an empty string.
      INFLUENCEXX = new List<Selector>  (){new SelectorXPath ( null ){ Name = STATUS_COL      , XPath = ""                          , DefaultValue = "OK"                },
                                          new SelectorXPath ( null ){ Name = "type"          , XPath = ""                          , DefaultValue = ""                },
                                          new SelectorXPath ( null ){ Name = "id"            , XPath = "id"                                                        },
                                          new SelectorXPath ( null ){ Name = "kloutId"       , XPath = "payload/kloutId"                                           },
                                          new SelectorXPath ( null ){ Name = "nick"          , XPath = "payload/nick"                                              },
                                          new SelectorXPath ( null ){ Name = "score"         , XPath = "payload/score/score"                                       },
                                          new SelectorXPath ( null ){ Name = "score_bucket"  , XPath = "payload/score/bucket"                                      },
                                          new SelectorXPath ( null ){ Name = "dayChange"     , XPath = "payload/scoreDeltas/dayChange"                             },
                                          new SelectorXPath ( null ){ Name = "weekChange"    , XPath = "payload/scoreDeltas/weekChange"                            },
                                          new SelectorXPath ( null ){ Name = "monthChange"   , XPath = "payload/scoreDeltas/monthChange"                           },
                                          new SelectorXPath ( null ){ Name = CONSTS.COL_NAME_DalnebexFromCache, XPath = "", DefaultValue = ""                           },
                                          new SelectorXPath ( null ){ Name = CONSTS.COL_NAME_DalnebexCachedAt, XPath ="" , DefaultValue = ""                            }};

    }
  }
}
