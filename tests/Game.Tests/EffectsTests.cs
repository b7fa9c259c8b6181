using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// 001_part's effects, on objects made in code.
	/// </summary>
	public class EffectsTests : EngineFixture
	{
		static Mesh Triangle(float x)
		{
			return new Mesh
			{
				vertices = new[] { new Vector3(x, 0, 0), new Vector3(x + 1, 0, 0), new Vector3(x, 1, 0) },
				uv = new[] { Vector2.zero, Vector2.right, Vector2.up },
				triangles = new[] { 0, 1, 2 },
			};
		}

		[Fact]
		public void BobMergesTheChildMeshesIntoOneSkinnedMeshWithABonePerPart()
		{
			var material = new GameObject("Material").AddComponent<MeshRenderer>();
			material.sharedMaterial = new Material(Shader.Find("Diffuse"));
			Bob bob = new GameObject("Bob").AddComponent<Bob>();
			bob.goMat = material.gameObject;
			for (int i = 0; i < 2; i++)
			{
				var part = new GameObject("Part" + i).AddComponent<MeshFilter>();
				part.sharedMesh = Triangle(i * 10);
				part.transform.parent = bob.transform;
				part.transform.localPosition = new Vector3(i, 0, 0);
			}

			Engine.Frame();
			bob._add = true;
			Engine.Frame();
			bob.combine = true;
			Engine.Frame();

			var skin = bob.GetComponent<SkinnedMeshRenderer>();
			Mesh merged = skin.sharedMesh;
			Assert.Equal(6, merged.vertexCount);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, merged.triangles);
			Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, System.Array.ConvertAll(merged.boneWeights, w => w.boneIndex0));
			Assert.Equal(2, skin.bones.Length);
			Assert.Equal(new Vector3(1, 0, 0), skin.bones[1].localPosition);
			Assert.Equal(2, merged.bindposes.Length);
			Assert.Same(material.sharedMaterial, skin.sharedMaterial);
			Assert.Null(bob.transform.Find("Trash"));
		}

		/// <summary>
		/// Nothing in the program holds a Bob (an editor tool driven by its flags), so the test makes
		/// one and ticks its flags as a user does: a second add and combine, without a reset, merges
		/// the new part with the parts combined before, each on its bone in its pose.
		/// </summary>
		[Fact]
		public void BobsSecondCombineAddsTheNewPartToTheMergedMesh()
		{
			var material = new GameObject("Material").AddComponent<MeshRenderer>();
			material.sharedMaterial = new Material(Shader.Find("Diffuse"));
			Bob bob = new GameObject("Bob").AddComponent<Bob>();
			bob.goMat = material.gameObject;
			Engine.Frame();
			for (int i = 0; i < 3; i++)
			{
				var part = new GameObject("Part" + i).AddComponent<MeshFilter>();
				part.sharedMesh = Triangle(i * 10);
				part.transform.parent = bob.transform;
				part.transform.localPosition = new Vector3(i, 0, 0);
				if (i == 0) continue; // the first two parts are combined together, then the third
				bob._add = true;
				Engine.Frame();
				bob.combine = true;
				Engine.Frame();
			}
			Engine.Frame();

			Assert.Empty(Errors);
			var skin = bob.GetComponent<SkinnedMeshRenderer>();
			Mesh merged = skin.sharedMesh;
			Assert.Equal(9, merged.vertexCount);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, merged.triangles);
			Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 2, 2, 2 }, System.Array.ConvertAll(merged.boneWeights, w => w.boneIndex0));
			Assert.Equal(3, skin.bones.Length);
			Assert.Equal(new Vector3(1, 0, 0), skin.bones[1].localPosition);
			Assert.Equal(new Vector3(2, 0, 0), skin.bones[2].localPosition);
			Assert.Equal(3, merged.bindposes.Length);
		}

		[Fact]
		public void TronTrailBuildsAStripOfSectionsThatFadeAndExpire()
		{
			TronTrail trail = new GameObject("Trail").AddComponent<TronTrail>();
			trail.time = 1f;
			for (int i = 0; i < 10; i++)
			{
				trail.transform.position = new Vector3(i, 0, 0);
				Engine.Frame();
			}

			Mesh mesh = trail.GetComponent<MeshFilter>().mesh;
			int sections = mesh.vertexCount / 2;
			Assert.Equal(10, sections);
			Assert.Equal((sections - 1) * 6, mesh.triangles.Length);
			// In the trail's own space: the newest section is where it stands, the one before a step behind.
			Assert.Equal(Vector3.zero, mesh.vertices[0]);
			Assert.Equal(new Vector3(0, 2, 0), mesh.vertices[1]);
			Assert.Equal(new Vector3(-1, 0, 0), mesh.vertices[2]);
			Assert.Equal(Color.white, mesh.colors[0]);
			Assert.True(mesh.colors[mesh.colors.Length - 1].a < 1f);

			Engine.Frames(40);
			Assert.Equal(0, trail.GetComponent<MeshFilter>().mesh.vertexCount);
		}

		[Fact]
		public void UVScrollerMovesBothTexturesByTimeAndAsksForTheDepthTexture()
		{
			var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			var quad = new GameObject("Water");
			quad.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Water"));
			UVScroller scroller = quad.AddComponent<UVScroller>();
			scroller.scrollSpeed = 0.5f;

			Engine.Frames(4);

			Vector2 expected = new Vector2(0, Time.time * 0.5f);
			Assert.Equal(expected, quad.renderer.material.GetTextureOffset("_MainTex"));
			Assert.Equal(expected, quad.renderer.material.GetTextureOffset("_BumpMap"));
			Assert.Equal(DepthTextureMode.Depth, camera.depthTextureMode);
		}
	}
}
