namespace DoubleClickConnector.DFP_201705_Reports {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.google.com/apis/ads/publisher/v201705")]
    public enum Column {
        
        /// <remarks/>
        AD_SERVER_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_DOWNLOADED_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_TARGETED_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_CLICKS,
        
        /// <remarks/>
        AD_SERVER_TARGETED_CLICKS,
        
        /// <remarks/>
        AD_SERVER_CTR,
        
        /// <remarks/>
        AD_SERVER_CPM_AND_CPC_REVENUE,
        
        /// <remarks/>
        AD_SERVER_CPD_REVENUE,
        
        /// <remarks/>
        AD_SERVER_CPA_REVENUE,
        
        /// <remarks/>
        AD_SERVER_ALL_REVENUE,
        
        /// <remarks/>
        AD_SERVER_WITHOUT_CPD_AVERAGE_ECPM,
        
        /// <remarks/>
        AD_SERVER_WITH_CPD_AVERAGE_ECPM,
        
        /// <remarks/>
        AD_SERVER_INVENTORY_LEVEL_PERCENT_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_LINE_ITEM_LEVEL_PERCENT_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_INVENTORY_LEVEL_PERCENT_CLICKS,
        
        /// <remarks/>
        AD_SERVER_LINE_ITEM_LEVEL_PERCENT_CLICKS,
        
        /// <remarks/>
        AD_SERVER_INVENTORY_LEVEL_WITHOUT_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_SERVER_INVENTORY_LEVEL_WITH_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_SERVER_LINE_ITEM_LEVEL_WITHOUT_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_SERVER_LINE_ITEM_LEVEL_WITH_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_SERVER_CODE_SERVED_COUNT,
        
        /// <remarks/>
        AD_SERVER_IMPRESSIONS_OUT_OF_NETWORK,
        
        /// <remarks/>
        AD_SERVER_CLICKS_OUT_OF_NETWORK,
        
        /// <remarks/>
        AD_SERVER_CTR_OUT_OF_NETWORK,
        
        /// <remarks/>
        AD_SERVER_UNFILTERED_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_UNFILTERED_CLICKS,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_DYNAMIC_ALLOCATION_IMPRESSIONS_OUT_OF_NETWORK,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_IMPRESSIONS,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_TARGETED_IMPRESSIONS,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_CLICKS,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_CLICKS,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_TARGETED_CLICKS,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_CTR,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_CTR,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_REVENUE,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_REVENUE,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_AVERAGE_ECPM,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_AVERAGE_ECPM,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_PERCENT_IMPRESSIONS,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_PERCENT_IMPRESSIONS,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_PERCENT_CLICKS,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_PERCENT_CLICKS,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_WITHOUT_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_INVENTORY_LEVEL_WITH_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_WITHOUT_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        ADSENSE_LINE_ITEM_LEVEL_WITH_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_MATCHED_REQUESTS,
        
        /// <remarks/>
        AD_EXCHANGE_AD_ECPM,
        
        /// <remarks/>
        AD_EXCHANGE_CLICKS,
        
        /// <remarks/>
        AD_EXCHANGE_ESTIMATED_REVENUE,
        
        /// <remarks/>
        AD_EXCHANGE_COVERAGE,
        
        /// <remarks/>
        AD_EXCHANGE_CTR,
        
        /// <remarks/>
        AD_EXCHANGE_LIFT,
        
        /// <remarks/>
        AD_EXCHANGE_CPC,
        
        /// <remarks/>
        AD_EXCHANGE_AD_REQUESTS,
        
        /// <remarks/>
        AD_EXCHANGE_AD_REQUEST_ECPM,
        
        /// <remarks/>
        AD_EXCHANGE_AD_REQUEST_CTR,
        
        /// <remarks/>
        AD_EXCHANGE_AD_CTR,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_DROPOFF_RATE,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_ABANDONMENT_RATE,
        
        /// <remarks/>
        AD_EXCHANGE_MATCHED_ECPM,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_MEASURABLE,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_VIEWABLE,
        
        /// <remarks/>
        AD_EXCHANGE_AVERAGE_VIEWABLE_TIME,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_ENABLED_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_MEASURED_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_VIEWED_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_AD_ECPM_LEGACY,
        
        /// <remarks/>
        AD_EXCHANGE_DEALS_BID_RESPONSES,
        
        /// <remarks/>
        AD_EXCHANGE_DEALS_MATCHED_REQUESTS,
        
        /// <remarks/>
        AD_EXCHANGE_DEALS_AD_REQUESTS,
        
        /// <remarks/>
        AD_EXCHANGE_DEALS_MATCH_RATE,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_QUARTILE_1,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_QUARTILE_3,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_TRUEVIEW_SKIP_RATE,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_TRUEVIEW_VIEWS,
        
        /// <remarks/>
        AD_EXCHANGE_VIDEO_TRUEVIEW_VTR,
        
        /// <remarks/>
        AD_EXCHANGE_THIRD_PARTY_FILL_RATE,
        
        /// <remarks/>
        MEDIATION_IMPRESSIONS,
        
        /// <remarks/>
        MEDIATION_ESTIMATED_REVENUE,
        
        /// <remarks/>
        MEDIATION_ECPM,
        
        /// <remarks/>
        MEDIATION_THIRD_PARTY_ECPM,
        
        /// <remarks/>
        MEDIATION_FILL_RATE,
        
        /// <remarks/>
        MEDIATION_PASSBACKS,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_TARGETED_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_CLICKS,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_TARGETED_CLICKS,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_CTR,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_PERCENT_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_PERCENT_CLICKS,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_REVENUE,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_WITHOUT_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_WITH_CPD_PERCENT_REVENUE,
        
        /// <remarks/>
        AD_EXCHANGE_LINE_ITEM_LEVEL_AVERAGE_ECPM,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_TARGETED_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_IMPRESSIONS_INCLUDING_OUT_OF_NETWORK_DELIVERY,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_CLICKS,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_CLICKS,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_TARGETED_CLICKS,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_CTR,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_CTR,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_CPM_AND_CPC_REVENUE,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_ALL_REVENUE,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_CPM_AND_CPC_REVENUE,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_ALL_REVENUE,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_WITHOUT_CPD_AVERAGE_ECPM,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_WITH_CPD_AVERAGE_ECPM,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_WITHOUT_CPD_AVERAGE_ECPM,
        
        /// <remarks/>
        TOTAL_LINE_ITEM_LEVEL_WITH_CPD_AVERAGE_ECPM,
        
        /// <remarks/>
        TOTAL_CODE_SERVED_COUNT,
        
        /// <remarks/>
        TOTAL_INVENTORY_LEVEL_UNFILLED_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_UNFILLED_IMPRESSIONS_OUT_OF_NETWORK,
        
        /// <remarks/>
        OPTIMIZATION_CONTROL_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_CONTROL_CLICKS,
        
        /// <remarks/>
        OPTIMIZATION_CONTROL_CTR,
        
        /// <remarks/>
        OPTIMIZATION_OPTIMIZED_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_OPTIMIZED_CLICKS,
        
        /// <remarks/>
        OPTIMIZATION_NON_OPTIMIZED_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_NON_OPTIMIZED_CLICKS,
        
        /// <remarks/>
        OPTIMIZATION_EXTRA_CLICKS,
        
        /// <remarks/>
        OPTIMIZATION_OPTIMIZED_CTR,
        
        /// <remarks/>
        OPTIMIZATION_LIFT,
        
        /// <remarks/>
        OPTIMIZATION_COVERAGE,
        
        /// <remarks/>
        OPTIMIZATION_BEHIND_SCHEDULE_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_NO_CLICKS_RECORDED_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_SPONSORSHIP_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_AS_FAST_AS_POSSIBLE_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_NO_ABSOLUTE_LIFETIME_GOAL_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_CONTROL_REVENUE,
        
        /// <remarks/>
        OPTIMIZATION_OPTIMIZED_REVENUE,
        
        /// <remarks/>
        OPTIMIZATION_CONTROL_ECPM,
        
        /// <remarks/>
        OPTIMIZATION_OPTIMIZED_ECPM,
        
        /// <remarks/>
        OPTIMIZATION_FREED_UP_IMPRESSIONS,
        
        /// <remarks/>
        OPTIMIZATION_ECPM_LIFT,
        
        /// <remarks/>
        REACH_FREQUENCY,
        
        /// <remarks/>
        REACH_AVERAGE_REVENUE,
        
        /// <remarks/>
        REACH,
        
        /// <remarks/>
        GRP_POPULATION,
        
        /// <remarks/>
        GRP_UNIQUE_AUDIENCE,
        
        /// <remarks/>
        GRP_UNIQUE_AUDIENCE_SHARE,
        
        /// <remarks/>
        GRP_AUDIENCE_IMPRESSIONS,
        
        /// <remarks/>
        GRP_AUDIENCE_IMPRESSIONS_SHARE,
        
        /// <remarks/>
        GRP_AUDIENCE_REACH,
        
        /// <remarks/>
        GRP_AUDIENCE_AVERAGE_FREQUENCY,
        
        /// <remarks/>
        GRP_GROSS_RATING_POINTS,
        
        /// <remarks/>
        SDK_MEDIATION_CREATIVE_IMPRESSIONS,
        
        /// <remarks/>
        SDK_MEDIATION_CREATIVE_CLICKS,
        
        /// <remarks/>
        SELL_THROUGH_FORECASTED_IMPRESSIONS,
        
        /// <remarks/>
        SELL_THROUGH_AVAILABLE_IMPRESSIONS,
        
        /// <remarks/>
        SELL_THROUGH_RESERVED_IMPRESSIONS,
        
        /// <remarks/>
        SELL_THROUGH_SELL_THROUGH_RATE,
        
        /// <remarks/>
        RICH_MEDIA_BACKUP_IMAGES,
        
        /// <remarks/>
        RICH_MEDIA_DISPLAY_TIME,
        
        /// <remarks/>
        RICH_MEDIA_AVERAGE_DISPLAY_TIME,
        
        /// <remarks/>
        RICH_MEDIA_EXPANSIONS,
        
        /// <remarks/>
        RICH_MEDIA_EXPANDING_TIME,
        
        /// <remarks/>
        RICH_MEDIA_INTERACTION_TIME,
        
        /// <remarks/>
        RICH_MEDIA_INTERACTION_COUNT,
        
        /// <remarks/>
        RICH_MEDIA_INTERACTION_RATE,
        
        /// <remarks/>
        RICH_MEDIA_AVERAGE_INTERACTION_TIME,
        
        /// <remarks/>
        RICH_MEDIA_INTERACTION_IMPRESSIONS,
        
        /// <remarks/>
        RICH_MEDIA_MANUAL_CLOSES,
        
        /// <remarks/>
        RICH_MEDIA_FULL_SCREEN_IMPRESSIONS,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_INTERACTIONS,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_INTERACTION_RATE,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_MUTES,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_PAUSES,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_PLAYES,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_MIDPOINTS,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_COMPLETES,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_REPLAYS,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_STOPS,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_UNMUTES,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_VIEW_TIME,
        
        /// <remarks/>
        RICH_MEDIA_VIDEO_VIEW_RATE,
        
        /// <remarks/>
        RICH_MEDIA_CUSTOM_EVENT_TIME,
        
        /// <remarks/>
        RICH_MEDIA_CUSTOM_EVENT_COUNT,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_START,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_FIRST_QUARTILE,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_MIDPOINT,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_THIRD_QUARTILE,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_COMPLETE,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_AVERAGE_VIEW_RATE,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_AVERAGE_VIEW_TIME,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_COMPLETION_RATE,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_TOTAL_ERROR_COUNT,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_VIDEO_LENGTH,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_SKIP_BUTTON_SHOWN,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_ENGAGED_VIEW,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_VIEW_THROUGH_RATE,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_AUTO_PLAYS,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_CLICK_TO_PLAYS,
        
        /// <remarks/>
        VIDEO_VIEWERSHIP_TOTAL_ERROR_RATE,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_100_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_101_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_102_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_200_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_201_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_202_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_203_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_300_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_301_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_302_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_303_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_400_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_401_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_402_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_403_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_405_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_500_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_501_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_502_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_503_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_600_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_601_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_602_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_603_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_604_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_900_COUNT,
        
        /// <remarks/>
        VIDEO_ERRORS_VAST_ERROR_901_COUNT,
        
        /// <remarks/>
        VIDEO_INTERACTION_PAUSE,
        
        /// <remarks/>
        VIDEO_INTERACTION_RESUME,
        
        /// <remarks/>
        VIDEO_INTERACTION_REWIND,
        
        /// <remarks/>
        VIDEO_INTERACTION_MUTE,
        
        /// <remarks/>
        VIDEO_INTERACTION_UNMUTE,
        
        /// <remarks/>
        VIDEO_INTERACTION_COLLAPSE,
        
        /// <remarks/>
        VIDEO_INTERACTION_EXPAND,
        
        /// <remarks/>
        VIDEO_INTERACTION_FULL_SCREEN,
        
        /// <remarks/>
        VIDEO_INTERACTION_AVERAGE_INTERACTION_RATE,
        
        /// <remarks/>
        VIDEO_INTERACTION_VIDEO_SKIPS,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_CONTROL_STARTS,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_OPTIMIZED_STARTS,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_CONTROL_COMPLETES,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_OPTIMIZED_COMPLETES,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_CONTROL_COMPLETION_RATE,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_OPTIMIZED_COMPLETION_RATE,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_COMPLETION_RATE_LIFT,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_CONTROL_SKIP_BUTTON_SHOWN,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_OPTIMIZED_SKIP_BUTTON_SHOWN,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_CONTROL_ENGAGED_VIEW,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_OPTIMIZED_ENGAGED_VIEW,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_CONTROL_VIEW_THROUGH_RATE,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_OPTIMIZED_VIEW_THROUGH_RATE,
        
        /// <remarks/>
        VIDEO_OPTIMIZATION_VIEW_THROUGH_RATE_LIFT,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_ELIGIBLE_IMPRESSIONS,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_AVERAGE_VIEWABLE_TIME,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_ELIGIBLE_IMPRESSIONS,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_REVENUE,
        
        /// <remarks/>
        AD_SERVER_ACTIVE_VIEW_AVERAGE_VIEWABLE_TIME,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_ELIGIBLE_IMPRESSIONS,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_REVENUE,
        
        /// <remarks/>
        ADSENSE_ACTIVE_VIEW_AVERAGE_VIEWABLE_TIME,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_VIEWABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_ELIGIBLE_IMPRESSIONS,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_MEASURABLE_IMPRESSIONS_RATE,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_REVENUE,
        
        /// <remarks/>
        AD_EXCHANGE_ACTIVE_VIEW_AVERAGE_VIEWABLE_TIME,
        
        /// <remarks/>
        TOTAL_ACTIVE_VIEW_REVENUE,
        
        /// <remarks/>
        VIEW_THROUGH_CONVERSIONS,
        
        /// <remarks/>
        CONVERSIONS_PER_THOUSAND_IMPRESSIONS,
        
        /// <remarks/>
        CLICK_THROUGH_CONVERSIONS,
        
        /// <remarks/>
        CONVERSIONS_PER_CLICK,
        
        /// <remarks/>
        VIEW_THROUGH_REVENUE,
        
        /// <remarks/>
        CLICK_THROUGH_REVENUE,
        
        /// <remarks/>
        TOTAL_CONVERSIONS,
        
        /// <remarks/>
        TOTAL_CONVERSION_REVENUE,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_IMPRESSIONS_COMPETING_TOTAL,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_UNFILLED_IMPRESSIONS_COMPETING,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_ELIGIBLE_IMPRESSIONS_TOTAL,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_IMPRESSIONS_NOT_COMPETING_TOTAL,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_IMPRESSIONS_NOT_COMPETING_PERCENT_TOTAL,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_SATURATION_RATE_TOTAL,
        
        /// <remarks/>
        DYNAMIC_ALLOCATION_OPPORTUNITY_MATCH_RATE_TOTAL,
        
        /// <remarks/>
        CONTRACTED_REVENUE_CONTRACTED_NET_REVENUE,
        
        /// <remarks/>
        CONTRACTED_REVENUE_LOCAL_CONTRACTED_NET_REVENUE,
        
        /// <remarks/>
        CONTRACTED_REVENUE_CONTRACTED_GROSS_REVENUE,
        
        /// <remarks/>
        CONTRACTED_REVENUE_LOCAL_CONTRACTED_GROSS_REVENUE,
        
        /// <remarks/>
        CONTRACTED_REVENUE_CONTRACTED_VAT,
        
        /// <remarks/>
        CONTRACTED_REVENUE_LOCAL_CONTRACTED_VAT,
        
        /// <remarks/>
        CONTRACTED_REVENUE_CONTRACTED_AGENCY_COMMISSION,
        
        /// <remarks/>
        CONTRACTED_REVENUE_LOCAL_CONTRACTED_AGENCY_COMMISSION,
        
        /// <remarks/>
        SALES_CONTRACT_CONTRACTED_IMPRESSIONS,
        
        /// <remarks/>
        SALES_CONTRACT_CONTRACTED_CLICKS,
        
        /// <remarks/>
        SALES_CONTRACT_CONTRACTED_VOLUME,
        
        /// <remarks/>
        SALES_CONTRACT_BUDGET,
        
        /// <remarks/>
        SALES_CONTRACT_REMAINING_BUDGET,
        
        /// <remarks/>
        SALES_CONTRACT_BUFFERED_IMPRESSIONS,
        
        /// <remarks/>
        SALES_CONTRACT_BUFFERED_CLICKS,
        
        /// <remarks/>
        SCHEDULED_SCHEDULED_IMPRESSIONS,
        
        /// <remarks/>
        SCHEDULED_SCHEDULED_CLICKS,
        
        /// <remarks/>
        SCHEDULED_SCHEDULED_VOLUME,
        
        /// <remarks/>
        SCHEDULED_SCHEDULED_NET_REVENUE,
        
        /// <remarks/>
        SCHEDULED_LOCAL_SCHEDULED_NET_REVENUE,
        
        /// <remarks/>
        SCHEDULED_SCHEDULED_GROSS_REVENUE,
        
        /// <remarks/>
        SCHEDULED_LOCAL_SCHEDULED_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_BUDGET,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_REMAINING_BUDGET,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_CONTRACTED_VOLUME,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_CONTRACTED_NET_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_LOCAL_TOTAL_CONTRACTED_NET_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_CONTRACTED_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_LOCAL_TOTAL_CONTRACTED_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_CONTRACTED_AGENCY_COMMISSION,
        
        /// <remarks/>
        SALES_TOTAL_LOCAL_TOTAL_CONTRACTED_AGENCY_COMMISSION,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_CONTRACTED_NET_REVENUE_WITH_VAT,
        
        /// <remarks/>
        SALES_TOTAL_LOCAL_TOTAL_CONTRACTED_NET_REVENUE_WITH_VAT,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_SCHEDULED_VOLUME,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_SCHEDULED_NET_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_LOCAL_TOTAL_SCHEDULED_NET_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_TOTAL_SCHEDULED_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_TOTAL_LOCAL_TOTAL_SCHEDULED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNRECONCILED_NET_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_UNRECONCILED_NET_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNRECONCILED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_UNRECONCILED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_FORECASTED_NET_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_FORECASTED_NET_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_FORECASTED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_FORECASTED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNIFIED_NET_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_UNIFIED_NET_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNIFIED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_UNIFIED_GROSS_REVENUE,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNIFIED_AGENCY_COMMISSION,
        
        /// <remarks/>
        UNIFIED_REVENUE_LOCAL_UNIFIED_AGENCY_COMMISSION,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNRECONCILED_VOLUME,
        
        /// <remarks/>
        UNIFIED_REVENUE_FORECASTED_VOLUME,
        
        /// <remarks/>
        UNIFIED_REVENUE_UNIFIED_VOLUME,
        
        /// <remarks/>
        EXPECTED_REVENUE_EXPECTED_NET_REVENUE,
        
        /// <remarks/>
        EXPECTED_REVENUE_LOCAL_EXPECTED_NET_REVENUE,
        
        /// <remarks/>
        EXPECTED_REVENUE_EXPECTED_GROSS_REVENUE,
        
        /// <remarks/>
        EXPECTED_REVENUE_LOCAL_EXPECTED_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_PIPELINE_PIPELINE_NET_REVENUE,
        
        /// <remarks/>
        SALES_PIPELINE_LOCAL_PIPELINE_NET_REVENUE,
        
        /// <remarks/>
        SALES_PIPELINE_PIPELINE_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_PIPELINE_LOCAL_PIPELINE_GROSS_REVENUE,
        
        /// <remarks/>
        SALES_PIPELINE_PIPELINE_AGENCY_COMMISSION,
        
        /// <remarks/>
        SALES_PIPELINE_LOCAL_PIPELINE_AGENCY_COMMISSION,
        
        /// <remarks/>
        RECONCILIATION_DFP_VOLUME,
        
        /// <remarks/>
        RECONCILIATION_THIRD_PARTY_VOLUME,
        
        /// <remarks/>
        RECONCILIATION_RECONCILED_VOLUME,
        
        /// <remarks/>
        RECONCILIATION_DISCREPANCY_PERCENTAGE,
        
        /// <remarks/>
        RECONCILIATION_RECONCILED_REVENUE,
        
        /// <remarks/>
        RECONCILIATION_IMPRESSION_DISCREPANCY,
        
        /// <remarks/>
        RECONCILIATION_CLICK_DISCREPANCY,
        
        /// <remarks/>
        RECONCILIATION_REVENUE_DISCREPANCY,
        
        /// <remarks/>
        BILLING_BILLABLE_NET_REVENUE,
        
        /// <remarks/>
        BILLING_LOCAL_BILLABLE_NET_REVENUE,
        
        /// <remarks/>
        BILLING_BILLABLE_GROSS_REVENUE,
        
        /// <remarks/>
        BILLING_LOCAL_BILLABLE_GROSS_REVENUE,
        
        /// <remarks/>
        BILLING_BILLABLE_NET_REVENUE_BEFORE_MANUAL_ADJUSTMENT,
        
        /// <remarks/>
        BILLING_LOCAL_BILLABLE_NET_REVENUE_BEFORE_MANUAL_ADJUSTMENT,
        
        /// <remarks/>
        BILLING_BILLABLE_GROSS_REVENUE_BEFORE_MANUAL_ADJUSTMENT,
        
        /// <remarks/>
        BILLING_LOCAL_BILLABLE_GROSS_REVENUE_BEFORE_MANUAL_ADJUSTMENT,
        
        /// <remarks/>
        BILLING_BILLABLE_VAT,
        
        /// <remarks/>
        BILLING_LOCAL_BILLABLE_VAT,
        
        /// <remarks/>
        BILLING_BILLABLE_AGENCY_COMMISSION,
        
        /// <remarks/>
        BILLING_LOCAL_BILLABLE_AGENCY_COMMISSION,
        
        /// <remarks/>
        BILLING_CAP_QUANTITY,
        
        /// <remarks/>
        BILLING_BILLABLE_VOLUME,
        
        /// <remarks/>
        BILLING_DELIVERY_ROLLOVER,
        
        /// <remarks/>
        BILLING_REALIZED_CPM,
        
        /// <remarks/>
        BILLING_REALIZED_RATE,
        
        /// <remarks/>
        DISCOUNTS_BREAKDOWN_CONTRACTED_NET_OVERALL_DISCOUNT,
        
        /// <remarks/>
        DISCOUNTS_BREAKDOWN_BILLABLE_NET_OVERALL_DISCOUNT,
        
        /// <remarks/>
        DISCOUNTS_BREAKDOWN_CONTRACTED_NET_NON_BILLABLE,
        
        /// <remarks/>
        INVOICED_IMPRESSIONS,
        
        /// <remarks/>
        INVOICED_UNFILLED_IMPRESSIONS,
        
        /// <remarks/>
        NIELSEN_IMPRESSIONS,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_IMPRESSIONS,
        
        /// <remarks/>
        NIELSEN_POPULATION_BASE,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_POPULATION_BASE,
        
        /// <remarks/>
        NIELSEN_UNIQUE_AUDIENCE,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_UNIQUE_AUDIENCE,
        
        /// <remarks/>
        NIELSEN_PERCENT_AUDIENCE_REACH,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_PERCENT_AUDIENCE_REACH,
        
        /// <remarks/>
        NIELSEN_AVERAGE_FREQUENCY,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_AVERAGE_FREQUENCY,
        
        /// <remarks/>
        NIELSEN_GROSS_RATING_POINTS,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_GROSS_RATING_POINTS,
        
        /// <remarks/>
        NIELSEN_PERCENT_IMPRESSIONS_SHARE,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_PERCENT_IMPRESSIONS_SHARE,
        
        /// <remarks/>
        NIELSEN_PERCENT_POPULATION_SHARE,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_PERCENT_POPULATION_SHARE,
        
        /// <remarks/>
        NIELSEN_PERCENT_AUDIENCE_SHARE,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_PERCENT_AUDIENCE_SHARE,
        
        /// <remarks/>
        NIELSEN_AUDIENCE_INDEX,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_AUDIENCE_INDEX,
        
        /// <remarks/>
        NIELSEN_IMPRESSIONS_INDEX,
        
        /// <remarks/>
        NIELSEN_IN_TARGET_IMPRESSIONS_INDEX,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_HOST_IMPRESSIONS,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_HOST_CLICKS,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_HOST_CTR,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_HOST_REVENUE,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_HOST_ECPM,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_PARTNER_REVENUE,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_PARTNER_ECPM,
        
        /// <remarks/>
        PARTNER_MANAGEMENT_UNFILLED_IMPRESSIONS,
    }
}
