/*
 * Tests MonoSingleton's Instance. On first access it creates a GameObject named after the type
 * with a leading dot and calls Init once. It adopts an existing object of that name without
 * calling Init. Once that object is destroyed, it creates no replacement. The constructor resets
 * the engine, so each test starts with an empty world.
 */
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MonoSingletonTests
{
	public class Created : MonoSingleton<Created>
	{
		public int inits;

		protected override void Init()
		{
			inits++;
		}
	}

	public class Found : MonoSingleton<Found>
	{
		public int inits;

		protected override void Init()
		{
			inits++;
		}
	}

	public class Quitting : MonoSingleton<Quitting>
	{
	}

	public MonoSingletonTests()
	{
		Engine.Reset();
	}

	[Fact]
	public void CreatesOneInstanceOnFirstAccessAndInitsItOnce()
	{
		Created first = Created.Instance;

		Assert.Same(first, Created.Instance);
		Assert.Equal(1, first.inits);
		Assert.Same(first.gameObject, GameObject.Find(".Created"));
		Assert.True(Created.HasInstance());
	}

	[Fact]
	public void ReusesAnObjectNamedAfterTheTypeWithoutInit()
	{
		Found existing = new GameObject(".Found").AddComponent<Found>();

		Assert.Same(existing, Found.Instance);
		Assert.Equal(0, existing.inits);
	}

	[Fact]
	public void CreatesNoNewInstanceOnceOneWasDestroyed()
	{
		Object.DestroyImmediate(Quitting.Instance.gameObject);

		// Unity's overloaded == treats a destroyed object as null, which Assert.Null would not
		// see.
		Assert.True(Quitting.Instance == null);
		Assert.Null(GameObject.Find(".Quitting"));
	}
}
