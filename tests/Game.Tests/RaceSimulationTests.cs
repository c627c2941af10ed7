/*
 * Tests Car's stepping against the race simulator. DriveByItself builds a Car with true as its
 * third argument and steps it until it finishes, returning its time in milliseconds. The other
 * tests launch and shift a player car by hand and compare the judged shifts and the final time.
 */
using Xunit;

public class RaceSimulationTests
{
	static int DriveByItself(CarData car)
	{
		Car raceCar = new Car(RaceTestData.Params(car), RaceDistance.Quarter, true, null);
		while (!raceCar.IsFinished)
		{
			raceCar.Step();
		}
		return raceCar.TimeMillis;
	}

	[Fact]
	public void TheOpponentDrivesLikeTheSimulator()
	{
		CarData car = RaceTestData.Car("2", 150);
		// The self-driving time must equal the simulator's time exactly.
		Assert.Equal(RaceTestData.Params(car).GetSimTime(), DriveByItself(car));
	}

	[Fact]
	public void AnOpponentRatedAboveItsCarGetsMorePower()
	{
		CarParams carParams = RaceTestData.Params(RaceTestData.Car("2", 150));
		// Doubling the opponent's rating over its car's rating must give a faster simulated time.
		var opponent = new Opponent { carParams = carParams, rating = carParams.Rating * 2 };
		Assert.True(opponent.GetCarParams().GetSimTime() < carParams.GetSimTime());
	}

	[Fact]
	public void ShiftsAreJudgedAgainstTheGearBandsAndCounted()
	{
		CarData car = RaceTestData.Car("1", 200);
		Car player = new Car(RaceTestData.Params(car), RaceDistance.Quarter);
		Assert.Equal(Car.ShiftType.Perfect, player.Launch(22, 0));

		// Gear 1 too early, gear 2 in the good band, gear 3 late, gear 4 perfect.
		int[] shiftPercent = { 0, 50, 75, 95, 85 };
		while (!player.IsFinished)
		{
			int gear = player.simulator.Gear;
			// Shifts when speed reaches the percentage of the gear's maximum speed set by
			// shiftPercent, compared as speed × 100 ≥ maxSpeed × percent.
			if (player.CanShift && player.simulator.Speed * 100 >= player.simulator.CurrentGearData.maxSpeed * shiftPercent[gear])
			{
				player.Shift();
			}
			player.Step();
		}

		Assert.Equal(2, player.earlyShifts);
		Assert.Equal(1, player.perfectShifts);
		Assert.Equal(1, player.lateShifts);
		// Badly timed manual shifts end slower than the car driving itself.
		Assert.True(player.TimeMillis > DriveByItself(car));
	}

	[Fact]
	public void TheLaunchIsJudgedByTheRevsAndALateOneCostsItsDelay()
	{
		CarData car = RaceTestData.Car("1", 200);
		Car player = new Car(RaceTestData.Params(car), RaceDistance.Quarter);
		Assert.Equal(Car.ShiftType.Late, player.Launch(26, 64));
		// A value of 5 judged against the start gear is Early, next to the Late launch at 26.
		Car.ShiftType early = Car.Judge(player.StartGearData, 5);

		Assert.Equal(Car.ShiftType.Early, early);
		while (!player.IsFinished)
		{
			player.Step();
		}
		// The late launch adds 1000 ms to the simulator's completion time.
		Assert.Equal(1000 + player.simulator.CompletionTime, player.TimeMillis);
	}
}
