using Blazorise.Charts;
using Microsoft.AspNetCore.Components;
using MP.Stats.Data;
using System;
using Blazorise;
using System.Linq;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using MP.Data.DatabaseModels;
using System.Threading.Tasks;
using MP.Data;

namespace MP.Stats.Components
{
    public partial class ChartScarti : ComponentBase
    {

        /// <summary>
        /// Setting a null list leaves the previous ParetoData and TSData in place and triggers no
        /// redraw. Otherwise the figures are recalculated first, and then the charts are redrawn
        /// after the render that follows.
        /// </summary>
        [Parameter]
        public List<ResScarti> RawData
        {
            get => _rawData;
            set
            {
                _rawData = value;
                if (value != null)
                {
                    // calcolo dati
                    recalcData();

                    // Avviso che devo ridisegnare...
                    redraws.Requested = true;
                }
            }
        }

        /// <summary>
        /// oggetto x grafico a barre
        /// </summary>
        private BarChartDataset<double> GetBarChartDataset()
        {
            // Colours are assigned by position in the Pareto order, so the largest causes always
            // get the first band.
            var barDataset = new BarChartDataset<double>()
            {
                Label = "Pareto Causali Scarto",
                Data = ParetoData.Select(x => x.value).ToList(),
                BackgroundColor = backgroundColors(ParetoData.Count, 0.4f),
                BorderColor = backgroundColors(ParetoData.Count, 1.0f),
                HoverBorderWidth = 5
            };

            return barDataset;
        }

        /// <summary>
        /// generazione stringe x i grafici a barre
        /// </summary>
        /// <returns></returns>
        private List<string> GetBarChartLabels()
        {
            var labels = ParetoData.Select(x => x.label).ToList();

            return labels;
        }

        /// <summary>
        /// oggetto x grafico a linea
        /// </summary>
        private LineChartDataset<double> GetLineChartDataset()
        {
            var lineDataset = new LineChartDataset<double>()
            {
                Label = "Numero Scarti Periodo",
                Data = TSData.Select(x => x.Value).ToList(),
                BorderColor = backgroundColors(1, 1.0f),
                Fill = true,
                PointRadius = 2,
                SteppedLine = true,
                BorderDash = new List<int>()
            };

            return lineDataset;
        }

        /// <summary>
        /// generazione stringe x i grafici di linea
        /// </summary>
        /// <returns></returns>
        private List<string> GetLineChartLabels()
        {
            // ddd dd.MM --> giorno settimana + num del mese

            var labels = TSData.Select(x => x.TLabel.ToString("ddd dd.MM")).ToList();

            return labels;
        }

        /// <summary>
        /// esegue calcolo dati
        /// </summary>
        private void recalcData()
        {
            if (RawData != null)
            {
                // Grouped by Causale, but each label is the first record's Descrizione, so two
                // causes with the same description show as two separate entries. Sorted by total
                // quantity, highest first: totals 5, 2 and 9 are listed as 9, 5, 2.
                ParetoData = RawData
                                .GroupBy(x => x.Causale)
                                .Select(y => new ChartKV()
                                {
                                    label = y.First().Descrizione,
                                    value = y.Sum(c => c.Qta)
                                })
                                .OrderByDescending(x => x.value)
                                .ToList();

                // Grouped by calendar day, so the time of day is dropped. A day with no rejects
                // has no point at all, rather than a zero.
                TSData = RawData
                            .GroupBy(x => x.DataOraRif.Date)
                            .Select(y => new ChartTS()
                            {
                                TLabel = y.First().DataOraRif.Date,
                                Value = y.Sum(c => c.Qta)
                            })
                            .OrderBy(x => x.TLabel)
                            .ToList();
            }
        }

        /// <summary>
        /// restituisce lista colori
        /// </summary>
        /// <param name="numRecords"></param>
        /// <param name="alpha"></param>
        /// <returns></returns>
        protected List<string> backgroundColors(int numRecords, float alpha)
        {
            var colors = new List<String>();

            // Integer division splits the colours into three bands. For 7 records that gives 2
            // red, 2 yellow and 3 blue. Fewer than 3 records are all blue, and 0 records gives an
            // empty list.
            for (var i = 0; i < numRecords / 3; i++)
            {
                colors.Add(ChartColor.FromRgba(255, 99, 132, alpha));
            }
            for (var i = 0; i < numRecords / 3; i++)
            {
                colors.Add(ChartColor.FromRgba(255, 206, 86, alpha));
            }
            while (colors.Count < numRecords)
            {
                colors.Add(ChartColor.FromRgba(54, 82, 235, alpha));
            }

            return colors;
        }

        private readonly ChartRedraws redraws = new ChartRedraws();

        /// <summary>
        /// Draws the data that RawData brought, after the render that put the charts on the page;
        /// they are there only when RawData has rows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (redraws.Requested && RawData?.Count > 0)
            {
                redraws.Requested = false;
                await HandleRedraw();
            }
        }

        /// <summary>
        /// Each chart is cleared before new labels and data are added, so datasets from an earlier
        /// call do not pile up.
        /// </summary>
        protected Task HandleRedraw()
        {
            return redraws.Run(async () =>
            {
                // se inizializzato...
                if (ParetoGuasti != null)
                {
                    await ParetoGuasti.Clear();
                    await ParetoGuasti.AddLabelsDatasetsAndUpdate(GetBarChartLabels(), GetBarChartDataset());
                }

                // se inizializzato...
                if (NumGuasti != null)
                {
                    await NumGuasti.Clear();
                    await NumGuasti.AddLabelsDatasetsAndUpdate(GetLineChartLabels(), GetLineChartDataset());
                }
            });
        }
    }
}
