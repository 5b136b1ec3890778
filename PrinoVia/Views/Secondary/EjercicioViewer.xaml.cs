/*
 * A quiz view that loads a subject's questions from the API and builds one stack of tappable
 * options per question. It shows one question at a time, and on the final Next it counts right and
 * wrong answers into the exercise object and shows a result panel. Loaded runs from the
 * constructor and fills preguntasContentList. PrevButton_Click and NextButton_Click then move
 * preguntaPos from 0 up to Count, where Count stands for the results page. The testFinished event,
 * which each option subscribes to during Loaded, is raised when the results are first built, to
 * colour the answers and lock the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Secondary
{
    public partial class EjercicioViewer : ContentView
    {
        /// <summary>
        /// Replaced by the constructor argument before Loaded runs.
        /// </summary>
        Core.EjercicioClass ejercicios = new Core.EjercicioClass();

        /// <summary>
        /// Index of the visible question; it equals preguntasContentList.Count while the results
        /// page is shown.
        /// </summary>
        int preguntaPos = 0;
        /// <summary>
        /// One stack per question, in the same order as ejercicios.preguntas, so an index here
        /// matches an index there.
        /// </summary>
        List<StackLayout> preguntasContentList = new List<StackLayout>();

        List<int> selectedAnswerIndexList = new List<int>();
        /// <summary>
        /// Stays null until the test is first finished; after that it is kept and only shown or
        /// hidden, so non-null means the test is over.
        /// </summary>
        Grid resultMainGrid;

        public EjercicioViewer(Core.EjercicioClass newEjercicios)
        {
            InitializeComponent();

            ejercicios = newEjercicios;
            // Loaded is async void, so the constructor returns before the questions arrive and the
            // view starts out empty.
            Loaded();
        }

        /// <summary>
        /// Each option in every question adds its own handler in Loaded, so one raise updates all
        /// options at once.
        /// </summary>
        event EventHandler testFinished;

        /// <summary>
        /// Resets the tallies, fetches the question list for the subject, and navigates back after
        /// an alert if the call fails or returns no questions.
        /// </summary>
        public async void Loaded()
        {
            actualMateLabel.Text = ejercicios.materiaName;

            PrevLabel.Text = "Salir";

            // The counts start at zero so the check in NextButton_Click sees that no tally has
            // been made yet.
            ejercicios.buenas = 0;
            ejercicios.malas = 0;
            Core.ApiHelper.QueryResponse<List<Core.PreguntaEjercicioClass>> response = await App.apiHelper.GetPreguntaList(ejercicios.materiaName);

            if (!response.IsSuccess)
            {
                await App.rootFrame.DisplayAlert("Error:", $"({response.RespCode}) {response.RespMsg}", "Aceptar");
                App.rootFrame.goBack();
                return;
            }
            // A null or empty list is handled like a failed call, because the navigation code
            // assumes at least one question.
            if (response.Object == null || response.Object.Count == 0)
            {
                await App.rootFrame.DisplayAlert("Error: ", "No se ha podido encontrar ejercicios para esta materia.", "Aceptar");
                App.rootFrame.goBack();
                return;
            }

            ejercicios.preguntas = response.Object;

            foreach (var pregunta in ejercicios.preguntas)
            {
                StackLayout preguntaStack = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Label preguntaLabel = new Label()
                {
                    Text = pregunta.pregunta,
                    TextColor = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Center
                };
                preguntaStack.Children.Add(preguntaLabel);
                List<Grid> opcionGridList = new List<Grid>();
                foreach (var opcion in pregunta.opciones)
                {
                    // The option's position within its question, taken before it is added, so the
                    // first option gets 0 and the third gets 2; the closures below capture this
                    // copy.
                    int opcionId = opcionGridList.Count;
                    Grid opcionGrid = new Grid();
                    Label opcionLabel = new Label()
                    {
                        Text = opcion,
                        TextColor = Color.White,
                        FontSize = 16,
                        HorizontalOptions = LayoutOptions.Fill,
                        Margin = new Thickness(0, 2)
                    };
                    opcionGrid.Children.Add(opcionLabel);
                    Core.CustomRenderers.TouchBox opcionTouch = new Core.CustomRenderers.TouchBox()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill
                    };
                    // Records the tapped option as the answer and highlights only its grid in
                    // semi-transparent white, clearing the others in the same question.
                    opcionTouch.Click += (object e, EventArgs s) =>
                    {
                        pregunta.selectedOptIndex = opcionId;
                        for (int i = 0; i < opcionGridList.Count; i++)
                        {
                            if (opcionId == i)
                            {
                                opcionGridList[i].BackgroundColor = Color.FromRgba(255, 255, 255, 125);
                            }
                            else
                            {
                                opcionGridList[i].BackgroundColor = Color.Transparent;
                            }
                        }
                    };
                    // After the test, the correct option turns green whatever was chosen, and a
                    // chosen wrong option turns red; if the choice was correct, only the green
                    // applies.
                    testFinished += (object e, EventArgs s) =>
                    {
                        if(opcionId == pregunta.respuestaIndex)
                        {
                            opcionGrid.BackgroundColor = Color.FromHex("#00ff00");
                        }
                        else if (opcionId == pregunta.selectedOptIndex)
                        {
                            opcionGrid.BackgroundColor = Color.FromHex("#ff0000");
                        }
                        // Options stop reacting to taps, so answers can't change while the user
                        // reviews them.
                        opcionTouch.IsEnabled = false;
                    };
                    opcionGrid.Children.Add(opcionTouch);
                    opcionGridList.Add(opcionGrid);
                    preguntaStack.Children.Add(opcionGrid);
                }
                // Only the first question starts visible; navigation toggles the rest.
                if(preguntasContentList.Count == 0)
                {
                    preguntaStack.IsVisible = true;
                }
                else
                {
                    preguntaStack.IsVisible = false;
                }
                preguntasContentList.Add(preguntaStack);
                ejercicioContainer.Children.Add(preguntaStack);
            }

            // The counter is 1-based, while preguntaPos is 0-based.
            questionCounter.Text = $"Pregunta 1 de {preguntasContentList.Count}.";
        }

        private void PrevButton_Click(object sender, EventArgs e)
        {
            // On the results page, Prev goes back to the last question and hides the results, and
            // Next is relabelled so it can reopen them.
            if(preguntaPos == preguntasContentList.Count && preguntaPos > 0)
            {
                preguntaPos--;
                preguntasContentList[preguntasContentList.Count - 1].IsVisible = true;
                if(resultMainGrid != null)
                {
                    resultMainGrid.IsVisible = false;
                }
                PrevLabel.Text = "<";
                NextLabel.Text = "Resultados";
                NextButton.IsEnabled = true;
                questionCounter.Text = $"Pregunta {preguntaPos + 1} de {preguntasContentList.Count}.";
            }
            else if (preguntaPos > 0)
            {
                preguntaPos--;
                preguntasContentList[preguntaPos+1].IsVisible = false;
                preguntasContentList[preguntaPos].IsVisible = true;
                if(preguntaPos == 0)
                {
                    PrevLabel.Text = "Salir";
                }
                if(preguntaPos < preguntasContentList.Count - 1)
                {
                    NextLabel.Text = ">";
                }
                questionCounter.Text = $"Pregunta {preguntaPos + 1} de {preguntasContentList.Count}.";
            }
            else if (preguntaPos == 0)
            {
                App.rootFrame.goBack();
            }
        }
        private void NextButton_Click(object sender, EventArgs e)
        {
            // Advances one question. On landing on the last one, Next reads "Terminar" before the
            // test is finished and "Resultados" afterwards.
            if (preguntaPos < preguntasContentList.Count - 1)
            {
                preguntaPos++;
                preguntasContentList[preguntaPos - 1].IsVisible = false;
                preguntasContentList[preguntaPos].IsVisible = true;
                if(preguntaPos == preguntasContentList.Count - 1)
                {
                    if(resultMainGrid == null)
                    {
                        NextLabel.Text = "Terminar";
                    }
                    else
                    {
                        NextLabel.Text = "Resultados";
                    }
                }
                if (preguntaPos > 0)
                {
                    PrevLabel.Text = "<";
                }
                questionCounter.Text = $"Pregunta {preguntaPos + 1} de {preguntasContentList.Count}.";
            }
            else if(preguntaPos == preguntasContentList.Count - 1)
            {
                preguntaPos++;
                if (resultMainGrid == null)
                {
                    // The tally runs only when the counts don't already add up to the number of
                    // questions. For example, with 3 questions where the first and third are
                    // right, buenas ends at 2 and malas at 1.
                    if (ejercicios.buenas + ejercicios.malas != preguntasContentList.Count)
                    {
                        foreach (var pregunta in ejercicios.preguntas)
                        {
                            if(pregunta.respuestaIndex == pregunta.selectedOptIndex)
                            {
                                ejercicios.buenas++;
                            }
                            else
                            {
                                ejercicios.malas++;
                            }
                        }
                    }

                    resultMainGrid = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill
                    };
                    StackLayout resultStackLayout = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Label buenaLabel = new Label()
                    {
                        Text = $"Tuviste {ejercicios.buenas} preguntas buenas.",
                        TextColor = Color.FromHex("#00ff00"),
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold
                    };
                    resultStackLayout.Children.Add(buenaLabel);
                    Label malaLabel = new Label()
                    {
                        Text = $"Tuviste {ejercicios.malas} preguntas malas.",
                        TextColor = Color.FromHex("#ff0000"),
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold
                    };
                    resultStackLayout.Children.Add(malaLabel);
                    resultMainGrid.Children.Add(resultStackLayout);
                    ejercicioContainer.Children.Add(resultMainGrid);

                    // Raised only on this first build, after the result panel is added, so every
                    // option is coloured and disabled once.
                    testFinished?.Invoke(this, new EventArgs());

                }
                // Reached both on the first finish and when returning from a review.
                resultMainGrid.IsVisible = true;
                preguntasContentList[preguntasContentList.Count - 1].IsVisible = false;
                PrevLabel.Text = "Revisar respuestas";
                NextLabel.Text = "";
                // No further step past the results, so Next is disabled and Prev offers to review
                // the answers.
                NextButton.IsEnabled = false;
                questionCounter.Text = $"Resultados.";
            }
        }
    }
}
