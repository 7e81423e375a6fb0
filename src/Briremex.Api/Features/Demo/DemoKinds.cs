namespace Briremex.Api.Features.Demo;

/// <summary>Rytmus dodávky v demo profile: mesačne, štvrťročne, náhodne (podľa pravdepodobnosti) alebo drobný výdavok v hotovosti.</summary>
public enum DemoSupplyKind { Monthly, Quarterly, Random, Cash }

/// <summary>Ako demo partner platí faktúry: načas, neskoro, zle (časť neuhradí) alebo v hotovosti.</summary>
public enum DemoPayStyle { OnTime, Late, Bad, Cash }
