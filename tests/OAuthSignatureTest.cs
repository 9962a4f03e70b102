/*
 * Checks GenerateSignature against fixed inputs with a known expected signature. Any change to
 * encoding, sorting, URL normalization or key building alters the result and fails here.
 */
using System;
using Elvinor.WebService.Twitter;
using Xunit;

public class OAuthSignatureTest
{
    [Fact]
    public void SignatureMatchesPublishedExample()
    {
        string url, parameters;
        string signature = new OAuthBase().GenerateSignature(
            new Uri("https://api.twitter.com/1.1/statuses/update.json?include_entities=true&status=Hello%20Ladies%20%2B%20Gentlemen%2C%20a%20signed%20OAuth%20request%21"),
            "xvz1evFS4wEEPTGEFPHBog", "kAcSOqF21Fu85e7zjz7ZN2U4ZRhfV3WpwPAoE3Z7kBw",
            "370773112-GmHxMAgYyLbNEtIKZeRNFsMKPR9EyMZeS9weJAEb", "LswwdoUaIvS8ltyTt5jkRh4J50vUPVVHtR2YPi5kE",
            "POST", "1318622958", "kYjzVBB8Y0ZFabxSWbWovY3uYSQ2pTgmZeNu2VS4cg", out url, out parameters);

        Assert.Equal("hCtSmYh+iHYCEqBWrE7C7hYmtUk=", signature);
        Assert.Equal("https://api.twitter.com/1.1/statuses/update.json", url);
        // Query pairs sort among the oauth_ ones by encoded name, so include_entities comes first
        // and status last. The status value is re-encoded with the same uppercase escapes it
        // arrived with.
        Assert.StartsWith("include_entities=true&oauth_consumer_key=xvz1evFS4wEEPTGEFPHBog&oauth_nonce=", parameters);
        Assert.EndsWith("&status=Hello%20Ladies%20%2B%20Gentlemen%2C%20a%20signed%20OAuth%20request%21", parameters);
    }
}
