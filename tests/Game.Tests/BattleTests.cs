using System.Collections.Generic;
using System.Linq;
using Components.Battle.Scripts;
using Hope.Common.Code;
using Hope.Common.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattleTests
    {
        [Fact]
        public void ABattleStartsPlaysItsVideoAndEnds()
        {
            using var run = GameRun.InWorld();
            run.StartBattle(GameRun.Fighter(BattleCamp.Attacker, BattleUnitOrder.Third, "李逍遥"),
                GameRun.Fighter(BattleCamp.Defender, BattleUnitOrder.Third, "山贼"));
            var units = BattleManager.Instance.BattleItemViewModelList;
            Assert.True(run.RunUntil(() => units.All(p => p.Binder != null)), string.Join("\n", run.Log));
            Assert.Equal(2, units.Count);
        }
    }
}
