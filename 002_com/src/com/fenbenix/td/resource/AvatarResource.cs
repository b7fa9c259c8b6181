/*
 * Holds an avatar's id, source URL and material, plus its load state. IsLoading is nullable, so it
 * can also be unset, and LoadError holds an error string.
 */
using UnityEngine;

namespace com.fenbenix.td.resource
{
    public class AvatarResource
    {
        public AvatarResource(string id, string url, Material avatarMaterial)
        {
            this.Id = id;
            this.Url = url;
            this.AvatarMaterial = avatarMaterial;
        }

        public string Url { get; set; }

        public Material AvatarMaterial { get; private set; }

        public string Id { get; private set; }
      
        public bool? IsLoading { get; set; }

        public string LoadError { get; set; }
    }
}
