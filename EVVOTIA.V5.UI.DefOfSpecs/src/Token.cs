/*
 * Token response, with JSON fields in the snake_case names OAuth 2.0 uses mapped onto the
 * properties. Cast copies the values into another type by matching property names.
 */
using Newtonsoft.Json;
using System.Linq;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public class Token : IToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Creates T through its public parameterless constructor and copies each property whose
        /// name also exists on Token. Types are not checked, so SetValue throws for a same-named
        /// property of an incompatible type or one without a setter.
        /// </summary>
        public T Cast<T>()
        {
            var sourceProperties = this.GetType().GetMembers().ToList().Where(source => source.MemberType == System.Reflection.MemberTypes.Property);
            var destinationProperties = typeof(T).GetMembers().ToList().Where(source => source.MemberType == System.Reflection.MemberTypes.Property);
            var commonProperties = destinationProperties.Where(memberInfo => sourceProperties.Select(c => c.Name).ToList().Contains(memberInfo.Name)).ToList();

            var destination = System.Activator.CreateInstance(typeof(T), false);
            foreach (var commonProperty in commonProperties)
            {
                var pi = typeof(T).GetProperty(commonProperty.Name);
                var propVal = this.GetType().GetProperty(commonProperty.Name).GetValue(this, null);
                pi.SetValue(destination, propVal, null);
            }

            return (T)destination;
        }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
