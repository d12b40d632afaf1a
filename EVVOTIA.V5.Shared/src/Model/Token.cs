/*
 * Holds a token read from JSON under the keys access_token, token_type and expires_in. Cast copies
 * its values into a new instance of another type by reflection, matching public properties by
 * name.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Shared.Model
{
    public class Token : IToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        public T Cast<T>()
        {
            var tokenProperties = this.GetType();
            var newType = typeof(T);
            // CreateInstance is called with nonPublic false, so T needs a public parameterless
            // constructor or the call throws before any copying.
            var newToken = Activator.CreateInstance(newType, false);

            var newMembers = typeof(T).GetMembers().ToList().Where(source => source.MemberType == System.Reflection.MemberTypes.Property);
            var oldMembers = tokenProperties.GetMembers().ToList().Where(source => source.MemberType == System.Reflection.MemberTypes.Property);

            // Keeps only properties whose name also exists on T. Contains compares names
            // case-sensitively, so AccessToken does not match accessToken, and properties of T
            // with no match keep their constructor values.
            var linq = oldMembers.ToList().Where(memberInfo => newMembers.ToList().Select(c => c.Name).Contains(memberInfo.Name));

            foreach (var member in linq)
            {
                PropertyInfo propertyInfo = typeof(T).GetProperty(member.Name);
                var value = this.GetType().GetProperty(member.Name).GetValue(this, null);
                // T's property must have a setter and a type that accepts the value. For example,
                // an int ExpiresIn copied onto a string property makes SetValue throw.
                propertyInfo.SetValue(newToken, value, null);
              
            }

            return (T)(newToken);
        }

    }
}
