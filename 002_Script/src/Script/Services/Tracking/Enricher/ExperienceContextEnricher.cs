/*
 * Adds one experience context, built once at construction, to every tracked event. The context
 * carries development in the Unity editor and production otherwise, a fixed locale, and the app
 * version string.
 */
using System.Collections.Generic;
using Script.Services.Info;
using Studio.Application.Services.StudioSnowplowTracking.Enricher;
using Studio.Snowplow.Tracking;
using Studio.Snowplow.Tracking.DataModels;
using UnityEngine;

namespace Script.Services.Tracking.Enricher
{
    public class ExperienceContextEnricher : ITrackingContextEnricher
    {
        private readonly ExperienceContext _experienceContext;
        private readonly IAppVersionService _appVersionService;
        
        public ExperienceContextEnricher(IAppVersionService appVersionService)
        {
            _appVersionService = appVersionService;
            // The version service must already be assigned here, because building the context
            // reads it; later version changes are not picked up.
            _experienceContext = BuildExperienceContext();
        }

        /// <summary>
        /// Each call returns a new list holding the same shared context object, and the tracked
        /// event itself is ignored.
        /// </summary>
        public List<ITrackingContext> GetAdditionalContexts(ITrackingContext trackedContext) => new() { _experienceContext };

        private ExperienceContext BuildExperienceContext()
        {
            var env = Application.isEditor ? ExperienceContext.Environment.development : ExperienceContext.Environment.production;
            string locale = "en";
            return new ExperienceContext(env, locale, _appVersionService.AppVersion.ToString());
        }       
    }
}
