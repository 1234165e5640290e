using Assets.Core.Dependencies.Locator;

// Lets Locator scan this assembly for its initializers.
[assembly: Braredex]
