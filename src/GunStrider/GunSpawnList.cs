/*
 * Manages six NPC spawn slots, each holding its current NPC and the time it was last vacated.
 * GetSpawnableIndices returns empty slots in a shuffled order, preferring slots whose respawn
 * cooldown has passed, and packs them into a PackedIndices value. SetSpawn and SetDespawn fill and
 * clear slots and report each change to the stage background. The enumerations list the occupied
 * slots.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunSpawnList
    {
        public const int MaxCount = 6;
        SpawnData[] mSpawnData;
        float mRespawnCooltime;
        /// <summary>
        /// Shuffled in place on every query, so the slot order carries over and is reshuffled each
        /// call.
        /// </summary>
        int[] mRandomIndex = new int[MaxCount] { 0, 1, 2, 3, 4, 5 };

        /// <summary>
        /// Holds up to eight 4-bit slot indices in one uint, with the most recently added index in
        /// the lowest bits. For example, Add(3) then Add(5) gives 0x35, where [0] is 3 and [1] is
        /// 5.
        /// </summary>
        public struct PackedIndices
        {
            uint mBits;
            int mCount;

            public void Add( int index )
            {
                mBits = ( mBits << 4 ) | ( uint )( index & 0xf );
                ++mCount;
            }

            public void Add( PackedIndices arg )
            {
                // Appends the other value's indices after this value's own, keeping both in order.
                mBits = ( mBits << ( arg.mCount * 4 ) ) | arg.mBits;
                mCount += arg.mCount;
            }

            public void Pop( int count )
            {
                // Removes the most recently added count indices. For example, Pop(1) on 0x35
                // leaves 0x3.
                mBits >>= ( count * 4 );
                mCount -= count;
            }

            public int Count { get { return mCount; } }
            public int this[int i] { get { return ( int )( ( mBits >> ( ( mCount - i - 1 ) * 4 ) ) & 0xf ); } }
        }

        public GunSpawnList()
        {
            mRespawnCooltime = Gun.GameData.MiscData.respawnCooltime;

            mSpawnData = new SpawnData[MaxCount];
            for( int i = 0; i < MaxCount; i++ )
            {
                mSpawnData[i] = new SpawnData()
                {
                    Npc = null,
                    DespawnTime = float.MinValue
                };
            }
        }

        public PackedIndices GetSpawnableIndices( int count )
        {
            mRandomIndex.Shuffle();

            var spawnable = default( PackedIndices );

            // Slots vacated before this time have finished their cooldown. For example, an elapsed
            // time of 10 and a cooldown of 3 give 7: a slot vacated at 6 qualifies in the first
            // pass, while one vacated at 8 only qualifies in the second.
            var leastDespawn = Gun.Stage.Time.TotalElapsed - mRespawnCooltime;

            for( int i = 0; i < MaxCount && count > 0; ++i )
            {
                var idx = mRandomIndex[i];
                var data = mSpawnData[idx];

                if( data.Npc == null && leastDespawn > data.DespawnTime )
                {
                    spawnable.Add( idx );

                    --count;
                }
            }

            // Empty slots still cooling down are used only when too few cooled slots exist. The
            // result may hold fewer than count indices when there are not enough empty slots.
            for( int i = 0; i < MaxCount && count > 0; ++i )
            {
                var idx = mRandomIndex[i];
                var data = mSpawnData[idx];

                if( data.Npc == null && leastDespawn <= data.DespawnTime )
                {
                    spawnable.Add( idx );

                    --count;
                }
            }

            return spawnable;
        }

        public GunNpcBase GetSpawnedNpc( int index )
        {
            return mSpawnData[index].Npc;
        }

        public IEnumerable<GunNpcBase> NpcList
        {
            get
            {
                for( int i = 0; i < MaxCount; i++ )
                {
                    var data = mSpawnData[i];
                    if( data.Npc != null )
                    {
                        yield return data.Npc;
                    }
                }
            }
        }

        public int GetSpawnCount()
        {
            int spawned = 0;
            for( int i = 0; i < MaxCount; ++i )
            {
                if( mSpawnData[i].Npc != null )
                {
                    spawned++;
                }
            }
            return spawned;
        }

        public IEnumerable<GunEnemy> EnemyList
        {
            get
            {
                for( int i = 0; i < MaxCount; i++ )
                {
                    var data = mSpawnData[i];
                    var enemy = data.Npc as GunEnemy;
                    if( enemy != null )
                    {
                        yield return enemy;
                    }
                }
            }
        }

        public IEnumerable<GunCivilian> CivialianList
        {
            get
            {
                for( int i = 0; i < MaxCount; i++ )
                {
                    var data = mSpawnData[i];
                    var civilian = data.Npc as GunCivilian;
                    if( civilian != null )
                    {
                        yield return civilian;
                    }
                }
            }
        }

        public void SetSpawn( int index, GunNpcBase npc )
        {
            // SpawnData is a class, so changing data updates the stored slot directly.
            var data = mSpawnData[index];
            if( data.Npc != null )
            {
                // An occupied slot logs an error but is still overwritten.
                Debug.LogError( "GunSpawner Error : Respawn" );
            }
            data.Npc = npc;
            // While a slot is occupied its despawn time is unused; SetDespawn sets it when the
            // slot is vacated.
            data.DespawnTime = 0;

            Gun.Stage.Background.OnNpcSpawn( index, npc );
        }

        public void SetDespawn( GunNpcBase npc )
        {
            for( int i = 0; i < MaxCount; ++i )
            {
                var data = mSpawnData[i];
                if( data.Npc == npc )
                {
                    data.Npc = null;
                    data.DespawnTime = Gun.Stage.Time.TotalElapsed;

                    Gun.Stage.Background.OnNpcSpawn( i, null );
                    // Only the first slot holding this NPC is cleared. An NPC in no slot leaves
                    // every slot unchanged.
                    break;
                }
            }
        }

        class SpawnData
        {
            public GunNpcBase Npc;
            public float DespawnTime;
        }
    }
}
