namespace speaktome
{
    public static class Constants
    {
        // The cloud speech service's subscription key and the region it was issued for.
        public const string CognitiveServicesApiKey = "YOUR_COGNITIVE_SERVICES_KEY";
        public const string CognitiveServicesRegion = "westus";
    }
}
