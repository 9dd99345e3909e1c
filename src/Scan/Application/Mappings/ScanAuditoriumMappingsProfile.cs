/*
 * Registers AutoMapper maps that turn scan auditorium exam entities into list rows and auditorium
 * models, turn log entities into log models, and turn auditorium models back into exam entities.
 * The list-row map copies the simple fields declaratively and ignores the computed ones. An
 * AfterMap step then fills those computed fields from the entity's StatItems collection and its
 * AllowedBlankTypes flags. The auditorium map turns the same flags into per-blank required
 * booleans.
 */
using Scan.Application.Contracts.Models;
using Scan.Domain.Shared.Entities;
using Scan.Domain.Shared.Enums;
using Kim.Common.Infrastructure.Enums;
using System.Linq.Expressions;
using Enum = System.Enum;

namespace Scan.Application.Mappings;

internal class ScanAuditoriumMappingsProfile : AutoMapper.Profile
{
    public ScanAuditoriumMappingsProfile()
    {
        // Members ignored here are filled in the AfterMap below, and ignoring them keeps
        // AutoMapper configuration validation from reporting them as unmapped. IsStaff is true
        // only for auditorium code 7777, and it decides which warning set is summed.
        CreateMap<ScanAuditoriumExam, ScanAuditoriumListItem>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.Id))
            .ForMember(d => d.Code, o => o.MapFrom(s => s.Auditorium.Code))
            .ForMember(d => d.Printed, o => o.MapFrom(s => s.PrintedSetCount))
            .ForMember(d => d.IsStaff, o => o.MapFrom(s => s.Auditorium.Code == 7777))
            .ForMember(d => d.BlankStats, o => o.Ignore())
            .ForMember(d => d.WorkCount, o => o.Ignore())
            .ForMember(d => d.ExportDateTime, o => o.MapFrom(s => s.ExportTime))
            .ForMember(d => d.NotFullWorkCount, o => o.Ignore())
            .ForMember(d => d.IsSummary, o => o.Ignore())
            .AfterMap((
                ScanAuditoriumExam s,
                ScanAuditoriumListItem d) =>
            {
                // StatItems is materialised once so the many lookups below don't enumerate the
                // source repeatedly. FirstOrDefault takes only the first item of a stat type,
                // while the Sum calls count every item of the chosen types.
                var statItems = s.StatItems.ToList();
                d.BlankStats = new ();
                d.WorkCount = statItems.FirstOrDefault(i => i.StatType == ScanStats.AuditoriumWorkCount)?.ActualCount??0;
                // With no ScansCount item, the lifted comparison null > 0 is false, so HasScans
                // becomes false rather than null.
                d.HasScans = statItems.FirstOrDefault(i => i.StatType == ScanStats.ScansCount)?.ActualCount > 0;
                d.NotFullWorkCount = statItems.FirstOrDefault(i => i.StatType == ScanStats.NotFullWorkCount)?.ActualCount??0;
                // Non-staff and staff auditoriums sum different stat types into Warnings. Only the
                // staff list includes BorderCount and A2BlankMissingCount, and only the non-staff
                // list includes NotFullWorkCount and the over-count types.
                if (!d.IsStaff)
                {
                    var warnStats = new List<ScanStats>()
                    {
                        ScanStats.NotFullWorkCount,
                        ScanStats.BlankAlienDismissStatusCount,
                        ScanStats.StatusDismissCount,
                        ScanStats.OverCount,
                        ScanStats.OverCountB2Line1OneAttach,
                        ScanStats.OverCountB2Line2OneAttach,
                        ScanStats.CountWithRequestDouble,
                        ScanStats.Count2DBlank,
                        ScanStats.CountRepeateScans,
                        ScanStats.CountRepeateScansOther,
                        ScanStats.CountRepeateScansOtherIme,
                        ScanStats.CountRepeateScansIme,
                        ScanStats.CountWrongBarCodeDopRegistered
                    };

                    var warnings = statItems.Where(i => warnStats.Contains(i.StatType)).ToList();
                    // A NotFullWorkCount of 2 and an OverCount of 1 give Warnings 3. With no
                    // matching items the result is 0.
                    d.Warnings = warnings.Any() ? warnings.Sum(i => i.ActualCount) : 0;
                }
                else
                {
                    var warnStats = new List<ScanStats>()
                    {
                        ScanStats.BlankAlienDismissStatusCount,
                        ScanStats.CountRepeateScans,
                        ScanStats.CountRepeateScansOtherIme,
                        ScanStats.CountRepeateScansIme,
                        ScanStats.BorderCount,
                        ScanStats.A2BlankMissingCount
                    };

                    var warnings = statItems.Where(i => warnStats.Contains(i.StatType)).ToList();
                    d.Warnings = warnings.Any() ? warnings.Sum(i => i.ActualCount) : 0;
                }


                // Each blank type enabled in AllowedBlankTypes adds one row that pairs the
                // expected total from the entity with the scanned count from the matching stat, or
                // 0 if that stat is absent. Disabled types add no row. Rows are appended in
                // ascending Order, so a consumer sorting by Order sees the same sequence.
                if (s.AllowedBlankTypes.HasFlag(BlankBarcodeType.Registration))
                {
                    d.BlankStats.Add(new StatItem()
                    {
                        Order = 1,
                        Name = "БР",
                        StatType = Contracts.Enums.ScanStats.RegistrationCount,
                        Total = s.Reg,
                        Count = statItems.FirstOrDefault(i => i.StatType == ScanStats.RegistrationCount)?.ActualCount??0,
                        IsBlankStat = true
                    });
                }
                if (s.AllowedBlankTypes.HasFlag(BlankBarcodeType.BlankOne))
                {
                    d.BlankStats.Add(new StatItem()
                    {
                        Order = 2,
                        Name = "БО1",
                        StatType = Contracts.Enums.ScanStats.BlanksOneCount,
                        Total = s.A1,
                        Count = statItems.FirstOrDefault(i => i.StatType == ScanStats.BlanksOneCount)?.ActualCount??0,
                        IsBlankStat = true
                    });
                }
                // The two A2 sheets get separate rows here, while ScanAuditorium.A2Required below
                // folds A2Sh1, A2Sh2 and B2CommonScan into one flag.
                if (s.AllowedBlankTypes.HasFlag(BlankBarcodeType.A2Sh1))
                {
                    d.BlankStats.Add(new StatItem()
                    {
                        Order = 4,
                        Name = "БО2 л1",
                        StatType = Contracts.Enums.ScanStats.A2Sh1Count,
                        Total = s.A2Sh1,
                        Count = statItems.FirstOrDefault(i => i.StatType == ScanStats.A2Sh1Count)?.ActualCount ?? 0,
                        IsBlankStat = true
                    });
                }
                if (s.AllowedBlankTypes.HasFlag(BlankBarcodeType.A2Sh2))
                {
                    d.BlankStats.Add(new StatItem()
                    {
                        Order = 5,
                        Name = "БО2 л2",
                        StatType = Contracts.Enums.ScanStats.A2Sh2Count,
                        Total = s.A2Sh2,
                        Count = statItems.FirstOrDefault(i => i.StatType == ScanStats.A2Sh2Count)?.ActualCount ?? 0,
                        IsBlankStat = true
                    });
                }

                if (s.AllowedBlankTypes.HasFlag(BlankBarcodeType.A2Attach))
                {
                    d.BlankStats.Add(new StatItem()
                    {
                        Order = 6,
                        Name = "ДБО2",
                        StatType = Contracts.Enums.ScanStats.A2AttachCount,
                        Total = s.Additional,
                        Count = statItems.FirstOrDefault(i => i.StatType == ScanStats.A2AttachCount)?.ActualCount ?? 0,
                        IsBlankStat = true
                    });
                }

                // The two rows below are added whatever the flags are. They carry no Total and
                // don't set IsBlankStat, which separates them from the blank-type rows above.
                d.BlankStats.Add(new StatItem()
                {
                    Order = 8,
                    StatType = Contracts.Enums.ScanStats.AlienBlanksCount,
                    Name = "В",
                    Count = statItems.FirstOrDefault(i => i.StatType == ScanStats.AlienBlanksCount)?.ActualCount ?? 0
                });

                // This row's count adds AlienInvalidBlanksCount and A3CombinedCount items
                // together, so counts of 2 and 3 give 5.
                d.BlankStats.Add(new StatItem()
                {
                    Order = 9,
                    StatType = Contracts.Enums.ScanStats.AlienA3CombinedCount,
                    Name = "Ф",
                    Count = statItems.Where(i => i.StatType == ScanStats.AlienInvalidBlanksCount || 
                             i.StatType == ScanStats.A3CombinedCount).Sum(i => i.ActualCount)
                });
            });

        // Members not listed map by matching names. A2Required tests each flag separately, so any
        // one of A2Sh1, A2Sh2 or B2CommonScan makes it true.
        CreateMap<ScanAuditoriumExam, ScanAuditorium>()
            .ForMember(d => d.Code, o => o.MapFrom(s => s.Auditorium.Code))
            .ForMember(d => d.Printed, o => o.MapFrom(s => s.PrintedSetCount))
            .ForMember(d => d.RegRequired, o => o.MapFrom(s => s.AllowedBlankTypes.HasFlag(BlankBarcodeType.Registration)))
            .ForMember(d => d.A1Required, o => o.MapFrom(s => s.AllowedBlankTypes.HasFlag(BlankBarcodeType.BlankOne)))
            .ForMember(d => d.A2Required, o => o.MapFrom(s => s.AllowedBlankTypes.HasFlag(BlankBarcodeType.A2Sh1) || s.AllowedBlankTypes.HasFlag(BlankBarcodeType.A2Sh2) || s.AllowedBlankTypes.HasFlag(BlankBarcodeType.B2CommonScan)))
            .ForMember(d => d.DopRequired, o => o.MapFrom(s => s.AllowedBlankTypes.HasFlag(BlankBarcodeType.A2Attach)));


        // Code is read from the exam's auditorium two navigations away. Every other member maps by
        // matching names.
        CreateMap<ScanAuditoriumExamLog, ScanAuditoriumLog>()
            .ForMember(d => d.Code, o => o.MapFrom(s => s.ScanAuditoriumExam.Auditorium.Code))
            ;

        // This map only renames Printed to PrintedSetCount. It is not a ReverseMap of the map
        // above, so none of the derived members defined there are translated back here.
        CreateMap<ScanAuditorium, ScanAuditoriumExam>()
            .ForMember(d => d.PrintedSetCount, o => o.MapFrom(s => s.Printed))
            ;
    }
}
